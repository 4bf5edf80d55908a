/*
 * Reads a JsonData value as an int by parsing its text, so text that is not an integer throws.
 */
using LitJson;

public static class JsonDataExtension
{
    /// <summary>
    /// 数字或数字字符串都按int读取
    /// </summary>
    public static int ValueAsInt(this JsonData data)
    {
        return int.Parse(data.ToString());
    }
}
