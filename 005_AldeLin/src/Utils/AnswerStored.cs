namespace AldeLin.Utils
{
    /// <summary>
    /// NOT_SET separates "never answered" from a stored NO.
    /// </summary>
    public enum AnswerStored
    {
        NOT_SET,
        NO,
        YES
    }
}
