// Stands in for the Retrofit library's converter interface (Retrofit.Converter.Converter), which
// the app implements to turn request objects into body text and answer text into objects.
namespace Retrofit.Converter
{
    public interface Converter
    {
        T FromBody<T>(string body);

        string ToBody(object data);
    }
}
