// Stands in for the Retrofit library's namespaces Retrofit.HttpService.Builders and
// Retrofit.Interfaces, which the API interfaces import but take nothing from. A namespace reaches
// another assembly only through a type in it, hence one empty internal class each.
namespace Retrofit.HttpService.Builders
{
    internal static class NamespaceHolder
    {
    }
}

namespace Retrofit.Interfaces
{
    internal static class NamespaceHolder
    {
    }
}
