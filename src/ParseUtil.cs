public static class ParseUtil
{
    public static int ParseStringToInt(string text, int defaultValue)
    {
        int value;
        return int.TryParse(text, out value) ? value : defaultValue;
    }
}
