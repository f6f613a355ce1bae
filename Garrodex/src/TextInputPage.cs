/// <summary>
/// A FormModelBase subclass that holds a caption and text as private strings.
/// </summary>
internal sealed class TextInputPage : FormModelBase
{
    private string _caption;
    private string _text;
}
