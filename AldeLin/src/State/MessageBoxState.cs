/*
 * Plain serializable record of an open message box: title, message text, error flag, id and the
 * captions of its buttons.
 */
using System.Collections.Generic;

namespace AldeLin.State
{
  public class MessageBoxState
  {
    public string Title { get; set; }
    public string Message { get; set; }
    public bool IsError { get; set; }
    public string Id { get; set; }
    public List<MessageBoxStateButton> Buttons { get; set; }
  }

  public class MessageBoxStateButton
  {
    public string Text { get; set; }
  }
}
