/*
 * Exposes the support contact details from Constants as read-only strings for binding, and builds
 * mailto and tel links from them.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Velvelio.App.ViewModels.Controls
{
    public class ContactInfoViewModel
    {
        public string SupportEmail => Constants.ContactEmail;
        public string SupportPhone => Constants.ContactPhone;
        public string SupportWhatsApp => Constants.WhatsAppLink;
        public string SupportWebsite => Constants.WebsiteLabel;
        public string WebsiteLink => Constants.WebsiteUrl;

        public string MailtoLink => "mailto:" + Constants.ContactEmail;
        /// <summary>
        /// Removes only spaces and parentheses, so "(11) 45" becomes "1145"; dashes and other
        /// characters stay in the tel link.
        /// </summary>
        public string TelLink => "tel:" + Constants.ContactPhone.Replace(" ", string.Empty).Replace("(", string.Empty).Replace(")", string.Empty);
    }
}
