/*
 * Message announcing a business name change, with both the previous and the new name.
 */
namespace Velvelio.App.Messages
{
    public class BusinessNameChangedMessage
    {
        public string OldName { get; set; }
        public string NewName { get; set; }

        public BusinessNameChangedMessage(string oldName, string newName)
        {
            OldName = oldName;
            NewName = newName;
        }
    }
}
