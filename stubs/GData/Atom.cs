// Stand-in for Google's GData spreadsheet client library and the spreadsheet service behind it:
// the Atom types the project uses, working on the local store of SpreadsheetStore (see README).
using System;
using System.Collections.Generic;
using Google.GData.Spreadsheets;

namespace Google.GData.Client
{
    public class AtomTextConstruct
    {
        public string Text { get; set; }
    }

    public class AtomUri
    {
        public AtomUri(string content)
        {
            Content = content;
        }

        public string Content { get; private set; }
    }

    public class AtomLink
    {
        public AtomLink(string rel, string type, string href)
        {
            Rel = rel;
            Type = type;
            HRef = new AtomUri(href);
        }

        public string Rel { get; private set; }
        public string Type { get; private set; }
        public AtomUri HRef { get; private set; }
        public string AbsoluteUri { get { return HRef.Content; } }
    }

    public class AtomLinkCollection : List<AtomLink>
    {
        public AtomLink FindService(string rel, string type)
        {
            foreach (AtomLink link in this)
                if (link.Rel == rel && (type == null || link.Type == type))
                    return link;
            return null;
        }
    }

    public class AtomEntry
    {
        public AtomEntry()
        {
            Title = new AtomTextConstruct();
            Links = new AtomLinkCollection();
        }

        public AtomTextConstruct Title { get; private set; }
        public AtomLinkCollection Links { get; private set; }

        // the service that produced the entry, and the address of the feed that holds it
        internal SpreadsheetsService Service { get; set; }
        internal string FeedUri { get; set; }

        public void Delete()
        {
            Service.Delete(this);
        }
    }

    public class AtomFeed
    {
        public AtomFeed()
        {
            Entries = new List<AtomEntry>();
        }

        public List<AtomEntry> Entries { get; private set; }

        internal SpreadsheetsService Service { get; set; }
        internal string FeedUri { get; set; }

        public TEntry Insert<TEntry>(TEntry entry) where TEntry : AtomEntry
        {
            return Service.Insert(new Uri(FeedUri), entry);
        }
    }

    public class FeedQuery
    {
        public FeedQuery(string baseUri)
        {
            BaseAddress = baseUri;
        }

        public string BaseAddress { get; set; }
    }
}
