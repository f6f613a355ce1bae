// Stand-in for the missing class that keeps this plug-in's hidden strings. It decodes nothing: each
// id gives an opaque token, never the text, so lines that compare against such a string match
// nothing and registry lookups by such a name find nothing.
internal static class ResourceStrings
{
    public static string fk(int id)
    {
        return "resource:" + id;
    }
}
