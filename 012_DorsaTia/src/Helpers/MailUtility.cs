using System;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using System.Text;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Writes MailMessage content through internal members of System.Net.Mail that are reached by
    /// name. A framework without these members makes the calls below fail with a null reference.
    /// </summary>
    public static class MailUtility
    {
        /// <summary>
        /// Saves the specified mail message to a filename as a *.eml file
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="filename">File name to save to</param>
        public static void Save(this MailMessage message, string filename, bool addUnsentHeader = true)
        {
            //Get the assembly and type for SmtpClient
            var assembly = typeof(SmtpClient).Assembly;
            // MailWriter is internal, so it can only be obtained by name through reflection.
            var mailWriterType = assembly.GetType("System.Net.Mail.MailWriter");

            //Create the file stream for writing the message
            using (var fileStream = File.Open(filename, FileMode.Create))
            {
                if (addUnsentHeader)
                {
                    // Written before the message, so X-Unsent becomes the first header. Mail
                    // clients then open the file as an editable draft. The BinaryWriter is not
                    // flushed on its own; it writes straight into the shared stream.
                    new BinaryWriter(fileStream).Write(Encoding.UTF8.GetBytes("X-Unsent: 1" + Environment.NewLine));
                }

                //Get reflection info for MailWriter contructor
                var mailWriterContructor =
                    mailWriterType.GetConstructor(
                        BindingFlags.Instance | BindingFlags.NonPublic, null,
                        new [] { typeof(Stream) }, null);

                //Construct MailWriter object with our FileStream
                var mailWriter = mailWriterContructor.Invoke(new object[] { fileStream });

                //Get reflection info for Send() method on MailMessage
                var sendMethod = typeof(MailMessage).GetMethod("Send",
                    BindingFlags.Instance | BindingFlags.NonPublic);

                //Call method passing in MailWriter
                sendMethod.Invoke(message,
                    BindingFlags.Instance | BindingFlags.NonPublic,
                    null,
                    new [] { 
                        mailWriter, 
                        true, 
                        true
                    }, null);

                //Finally get reflection info for Close() method on our MailWriter
                var closeMethod = mailWriter.GetType().GetMethod("Close",
                    BindingFlags.Instance | BindingFlags.NonPublic);

                //Call close method
                closeMethod.Invoke(mailWriter,
                    BindingFlags.Instance | BindingFlags.NonPublic,
                    null,
                    new object[] { }, null);
            }
        }
    }
}
