/*
 * Carries one notification between view models: who sent it, which action it asks for and an
 * optional payload, all fixed once it is built.
 */
namespace MCD200Report.ViewModel.Notification
{
    public class MessageVm
    {
        public TypeAction Action { get; private set; }

        public TypeSender Sender { get; private set; }

        public object Args { get; private set; }

        /// <summary>
        /// With this form Args stays null, so receivers must handle a missing payload.
        /// </summary>
        public MessageVm(TypeSender sender, TypeAction action)
            : this(sender, action, null)
        {
        }

        public MessageVm(TypeSender sender, TypeAction action, object args)
        {
            Action = action;
            Sender = sender;
            Args = args;
        }
    }
}
