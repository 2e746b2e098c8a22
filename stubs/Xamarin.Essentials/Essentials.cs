// Stand-in for Xamarin.Essentials: the served package throws off a phone. Only the members the app
// calls: preferences held in memory, the phone's mail app (each composed mail is kept in a folder
// of its own under an outbox folder) and the running app's version.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly ConcurrentDictionary<string, string> values = new ConcurrentDictionary<string, string>();

        public static string Get(string key, string defaultValue) => values.TryGetValue(key, out var value) ? value : defaultValue;

        public static void Set(string key, string value) => values[key] = value;
    }

    public static class AppInfo
    {
        public static string VersionString => Assembly.GetEntryAssembly()?.GetName().Version.ToString();
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath, string contentType)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<EmailAttachment> Attachments { get; } = new List<EmailAttachment>();
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public static class Email
    {
        /// <summary>
        /// The outbox folder: $OUTBOX, else "outbox" in the temp folder.
        /// </summary>
        static string Outbox => Environment.GetEnvironmentVariable("OUTBOX") ?? Path.Combine(Path.GetTempPath(), "outbox");

        /// <summary>
        /// Keeps the mail in a new folder of the outbox: subject and body in mail.txt, and a copy of
        /// each attachment, since the caller may delete its files once this returns.
        /// </summary>
        public static Task ComposeAsync(EmailMessage message)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Outbox, DateTime.Now.ToString("yyyyMMdd-HHmmss-fffffff"))).FullName;
            File.WriteAllText(Path.Combine(folder, "mail.txt"), message.Subject + "\n\n" + message.Body + "\n");
            foreach (var attachment in message.Attachments)
            {
                File.Copy(attachment.FullPath, Path.Combine(folder, Path.GetFileName(attachment.FullPath)));
            }
            Console.WriteLine("Mail app: \"" + message.Subject + "\" with " + message.Attachments.Count + " attachment(s) kept in " + folder);
            return Task.CompletedTask;
        }
    }
}
