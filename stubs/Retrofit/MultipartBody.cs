// Stands in for the Retrofit library's MultipartBody: a file that a [Multipart] request sends as a
// file part.
using System.IO;

public class MultipartBody
{
    internal readonly FileInfo file;

    public MultipartBody(FileInfo file)
    {
        this.file = file;
    }
}
