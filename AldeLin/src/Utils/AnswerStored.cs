/*
 * ASK, YES_OR_NO and NONE are aliases sharing NOT_SET's value, zero.
 */
namespace AldeLin.Utils
{
    public enum AnswerStored
    {
        NOT_SET,
        NO,
        YES,
        ASK = NOT_SET,
        YES_OR_NO = NOT_SET,
        NONE = NOT_SET
    }
}
