/// <summary>
/// Form model that adds one nullable string field, _filePath, to FormModelBase.
/// </summary>
internal sealed class FilePromptModel : FormModelBase
{
    private string? _filePath;
}
