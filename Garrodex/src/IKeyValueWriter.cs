/// <summary>
/// Contract that writes a string value under a string key.
/// </summary>
internal interface IKeyValueWriter
{
    void Write(string key, string value);
}
