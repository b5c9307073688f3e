/*
 * Holds the text of a routing notification and compares notifications by value. Equality and
 * hashing use only Title, Message, Details and ImgURL, so two notifications with the same text are
 * equal even if they were created at different times. The == operator goes through
 * EqualityComparer, which deals with nulls first and then calls the typed Equals.
 */
using System;
using System.Collections.Generic;

namespace DorsaTia.Notifications.Model
{
    public class RoutingNotification : IEquatable<RoutingNotification>
    {
        public DateTime Created { get; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Details { get; set; }
        public string ImgURL { get; set; }

        public RoutingNotification()
        {
            // Created is stamped in local time once and cannot change; the other constructor
            // chains here, so it gets the stamp too.
            Created = DateTime.Now;
        }

        public RoutingNotification(string title, string message, string details, string imgUrl = null) : this()
        {
            Title = title;
            Message = message;
            Details = details;
            ImgURL = imgUrl;
        }

        public override bool Equals(object other)
        {
            if (!(other is RoutingNotification otherNotification))
                return false;

            // The static string.Equals compares ordinally and treats two nulls as equal, which
            // matches the typed overload.
            return string.Equals(Title, otherNotification.Title) &&
                   string.Equals(Message, otherNotification.Message) &&
                   string.Equals(Details, otherNotification.Details) &&
                   string.Equals(ImgURL, otherNotification.ImgURL);
        }

        public bool Equals(RoutingNotification other)
        {
            // Here other == null goes through the operator; the default comparer returns false
            // when only one side is null and does not call back into Equals, so this does not
            // recurse.
            return !(other == (RoutingNotification)null) &&
                   this.Title == other.Title &&
                   this.Message == other.Message &&
                   this.Details == other.Details &&
                   this.ImgURL == other.ImgURL;
        }

        public override int GetHashCode()
        {
            // Each property's hash is folded into the running value by a multiply and an add. Null
            // strings contribute 0, and overflow wraps in the default unchecked context.
            int hash = -1857924817; 

            hash = -1521134295 * hash + EqualityComparer<string>.Default.GetHashCode(Title);
            hash = -1521134295 * hash + EqualityComparer<string>.Default.GetHashCode(Message);
            hash = -1521134295 * hash + EqualityComparer<string>.Default.GetHashCode(Details);
            hash = -1521134295 * hash + EqualityComparer<string>.Default.GetHashCode(ImgURL);

            return hash;
        }

        public static bool operator ==(RoutingNotification left, RoutingNotification right)
        {
            return EqualityComparer<RoutingNotification>.Default.Equals(left, right);
        }

        public static bool operator !=(RoutingNotification left, RoutingNotification right)
        {
            return !(left == right);
        }
    }
}
