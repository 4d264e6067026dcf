/*
 * One message published on the message server: an identifier that marks it as dismissed, and the
 * title and body that ModalMessageDialog shows.
 */
namespace Mivora
{
    internal class ModalMessage
    {
        internal string Id { get; set; }

        internal string Title { get; set; }

        internal string Body { get; set; }
    }
}
