/*
 * Holds an at-mention as HTML text with a sub-caption, a tag object and an image, resolves the
 * first anchor's href against a server base URI, and identifies mentions by Id when one is set.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;

namespace SolvaTra.Common.Objects
{
    public sealed class AtMention : JiveObjectBase
    {
        public string Html { get; set; }
        public string SubCaption { get; set; }
        public object Tag { get; set; }
        public GalleryImagePart Image { get; set; }

        public string GetLink(Uri serverUrl)
        {
            // The lazy .*? stops at the first href inside the first anchor, so for Html '<a
            // class="m" href="/people/5">' the Href group is '/people/5'; with no anchor the
            // method returns null.
            var result = Regex.Match(Html, "<a.*?href=\"(?<Href>[^\"]*)\"");
            if(result.Success)
            {
                return new Uri(serverUrl, result.Groups["Href"].Value.TrimStart('/')).ToString();
            }

            return null;
        }

        public override bool Equals(object obj)
        {
            if(obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            // Equality is decided by comparing hash codes, so two mentions with equal non-null Ids
            // compare equal.
            return GetHashCode() == obj.GetHashCode();
        }

        public override int GetHashCode()
        {
            if(Id != null)
            {
                return Id.GetHashCode();
            }
            // Without an Id, hashing falls back to the inherited GetHashCode.
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return Html;
        }
    }
}
