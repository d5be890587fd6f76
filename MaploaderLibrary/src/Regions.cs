using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace MaploaderLibrary
{
    /// <summary>
    /// A region of the catalogue, or an installed one: its sub-regions, and for a region that can
    /// be installed, its archive.
    /// </summary>
    public class RegionItem
    {
        public RegionItem()
        {
            SubRegions = new ObservableCollection<RegionItem>();
        }

        public int Id { get; set; }
        public string RegionName { get; set; }
        public string Description { get; set; }
        public ObservableCollection<RegionItem> SubRegions { get; private set; }

        public IEnumerable<RegionItem> SubRegionsList
        {
            get { return SubRegions; }
        }

        /// <summary>
        /// The archive's file name on the server; null for a region made only of sub-regions.
        /// </summary>
        public string Archive { get; set; }
        public ulong ArchiveSize { get; set; }

        /// <summary>
        /// The storage the installed region takes.
        /// </summary>
        public ulong InstalledSize { get; set; }

        /// <summary>
        /// A region element of the catalogue, with its sub-regions.
        /// </summary>
        internal static RegionItem FromXml(XElement element)
        {
            RegionItem item = new RegionItem
            {
                Id = (int?)element.Attribute("id") ?? 0,
                RegionName = (string)element.Attribute("name") ?? "",
                Description = (string)element.Attribute("description") ?? "",
                Archive = (string)element.Attribute("archive"),
                ArchiveSize = (ulong?)element.Attribute("archiveSize") ?? 0,
                InstalledSize = (ulong?)element.Attribute("size") ?? 0
            };
            foreach (XElement child in element.Elements("region"))
            {
                item.SubRegions.Add(FromXml(child));
            }
            return item;
        }
    }

    /// <summary>
    /// The region catalogue: a root (id 0) whose sub-regions are the continents.
    /// </summary>
    public class RegionList
    {
        static readonly RegionList instance = new RegionList();

        public static RegionList Instance
        {
            get { return instance; }
        }

        public RegionItem Root { get; internal set; }

        /// <summary>
        /// The region with an id, anywhere in the catalogue; null where there is none.
        /// </summary>
        public RegionItem Find(int id)
        {
            return Root == null ? null : Find(Root, id);
        }

        static RegionItem Find(RegionItem item, int id)
        {
            return item.Id == id ? item : item.SubRegions.Select(s => Find(s, id)).FirstOrDefault(s => s != null);
        }
    }
}
