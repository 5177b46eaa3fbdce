/*
 * Hands data to device features: email with or without attachment, dialing and phone-number
 * formatting, web sites, a card's address, and viewers for PDF or Excel, HTML and pictures.
 * Viewers take whether the file is generated or cacheable, plus a card title and recipients.
 */
using System.Collections.Generic;
using AldeLin.Card;

namespace AldeLin.Utils
{
    public interface IExtraActionHelper
    {
        void SendEmail(string to);
        void SendEmailWithAttachment(List<string> to, string title, string path, bool isCacheable);
        void Dial(string number);
        void ShowWebSite(string url);
        void ShowAddress(Card.Card card, object frame);
        void ShowPdfOrExcel(string fileName, bool isPdf, bool isGenerated, bool isCacheable, string cardTitle, List<string> to);
        void ShowHtml(string filePath, bool isGenerated, string cardTitle, List<string> to);
        void DisplayPicture(string title, string filePath, bool isGenerated, bool isCacheable, string cardTitle, List<string> to);
        string FormatPhoneNumberForDialing(string phoneNumber);
    }
}
