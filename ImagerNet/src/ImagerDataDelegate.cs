/*
 * Declares the handler signature for events that deliver ImagerDataArgs.
 */
namespace ImagerNet
{
    public delegate void ImagerDataDelegate(object sender, ImagerDataArgs e);
}
