/*
 * Keeps the session log in memory. ConsoleManager, a persistent singleton, holds a list of
 * ConsoleItems, and each item has a timestamped title, a subtitle and ConsoleSubItems tagged with
 * a log type. Items serialize to text lines for the clipboard, which can be encrypted, and each
 * level offers a Matches test used by the console search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace SYDENOR.VTS
{
    public class ConsoleItem
    {
        public string Title { get; private set; }
        public string SubTitle { get; private set; }
        public List<ConsoleSubItem> Children { get; private set; } = new List<ConsoleSubItem>();

        public ConsoleItem(string title, string subTitle)
        {
            // The title is prefixed with the bracketed local time of creation, in day/month/year
            // hour:minute:second form.
            Title = "[" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "] " + title;
            SubTitle = subTitle;
        }

        public void Add(ELogType type, string title, string message)
        {
            Children.Add(new ConsoleSubItem(type, title, message));
        }

        public string Serialize()
        {
            var stringBuilder = new StringBuilder();

            // The stored title, which already starts with the timestamp, is bracketed again before
            // the subtitle; each child then adds a "[title] message" line.
            stringBuilder.AppendLine("[" + Title + "] " + SubTitle);
            foreach (var child in Children)
            {
                stringBuilder.AppendLine(child.Serialize(true));
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Only the item texts are lowercased, so the caller must pass lowercase text; an item
        /// matches if its title, subtitle or any child contains it.
        /// </summary>
        public bool Matches(string text)
        {
            return Title.ToLower().Contains(text) || SubTitle.ToLower().Contains(text) ||
                Children.Any(subItem => subItem.Matches(text));
        }
    }

    public class ConsoleSubItem
    {
        public ELogType LogType { get; private set; }
        public string Title { get; private set; }
        public string Message { get; private set; }

        public ConsoleSubItem(ELogType logType, string title, string message)
        {
            LogType = logType;
            Title = title;
            Message = message;
        }

        public string Serialize(bool includeTitle)
        {
            if(includeTitle)
            {
                return "[" + Title + "] " + Message;
            }

            return Message;
        }

        public bool Matches(string text)
        {
            return Title.ToLower().Contains(text) || Message.ToLower().Contains(text);
        }
    }

    public class ConsoleManager : PersistentSingleton<ConsoleManager>
    {
        public List<ConsoleItem> ConsoleItems { get; private set; } = new List<ConsoleItem>();

        /// <summary>
        /// Returns the new item so the caller can attach children with ConsoleItem.Add.
        /// </summary>
        public ConsoleItem Add(string title, string subTitle)
        {
            var item = new ConsoleItem(title, subTitle);
            ConsoleItems.Add(item);
            return item;
        }

        public void CopyToClipboard(bool encrypt)
        {
            var serializedSessionHistory = Serialize();
            if (encrypt)
            {
                // Encryption applies only when encrypt is true; otherwise the serialized text is
                // copied as it is.
                serializedSessionHistory = Cryptography.Encrypt(serializedSessionHistory);
            }

            Utils.CopyStringToClipboard(serializedSessionHistory);
            ShowCopyConfirmation();
        }

        public static void ShowCopyConfirmation()
        {
            UIDialog.Show("CopiedToClipboard");
        }

        public string Serialize()
        {
            // Serializes each item and joins the results with ToLines.
            return ConsoleItems.ConvertAll((item) => item.Serialize()).ToLines();
        }
    }
}
