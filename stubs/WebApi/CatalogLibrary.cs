// Stand-in for the product's catalog server: the catalog items it is given, their release keys and packs.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.Json;

namespace WebApi
{
    /// <summary>
    /// One catalog item: the folder holding its .data file, packed with its path from the catalog
    /// root (e.g. Sceneries/Forest/...), as the player unzips a pack into its catalog folder.
    /// </summary>
    public class CatalogItem
    {
        public string Id { get; set; }
        public string Version { get; set; }
        public string PackPath { get; set; }
        public long PackSize { get; set; }
    }

    /// <summary>
    /// Reads the catalog folder once at start. Release keys are handed out by a check and are valid
    /// 30 minutes for downloading that item. Not thread-safe: the server locks around it.
    /// </summary>
    public class CatalogLibrary : IDisposable
    {
        private static readonly TimeSpan RELEASE_KEY_LIFETIME = TimeSpan.FromMinutes(30);

        private readonly string _packFolder;
        private readonly Dictionary<string, CatalogItem> _items = new Dictionary<string, CatalogItem>();
        private readonly Dictionary<string, (string Id, DateTime ExpiresAt)> _releaseKeys = new Dictionary<string, (string, DateTime)>();

        public CatalogLibrary(string catalogFolder)
        {
            _packFolder = Path.Combine(Path.GetTempPath(), "WebApi-catalog-" + Guid.NewGuid().ToString("N"));
            if (string.IsNullOrEmpty(catalogFolder))
            {
                return;
            }
            if (!Directory.Exists(catalogFolder))
            {
                throw new DirectoryNotFoundException("catalog folder not found: " + catalogFolder);
            }
            Directory.CreateDirectory(_packFolder);

            string root = Path.GetFullPath(catalogFolder);
            foreach (string dataFile in Directory.GetFiles(root, "*.data", SearchOption.AllDirectories))
            {
                JsonElement? data = JsonText.ReadObject(File.ReadAllText(dataFile));
                string id = data.HasValue ? JsonText.GetString(data.Value, "ID") : null;
                if (string.IsNullOrEmpty(id))
                {
                    continue;
                }

                var item = new CatalogItem
                {
                    Id = id,
                    Version = JsonText.GetString(data.Value, "ItemVersion") ?? "1.0",
                    PackPath = Path.Combine(_packFolder, _items.Count + ".vtspack")
                };
                Pack(root, Path.GetDirectoryName(dataFile), item.PackPath);
                item.PackSize = new FileInfo(item.PackPath).Length;
                _items[id] = item;
            }
        }

        public CatalogItem Find(string id)
        {
            _items.TryGetValue(id ?? string.Empty, out CatalogItem item);
            return item;
        }

        public string IssueReleaseKey(CatalogItem item)
        {
            string key = AccountStore.NewSecret();
            _releaseKeys[key] = (item.Id, DateTime.UtcNow + RELEASE_KEY_LIFETIME);
            return key;
        }

        /// <summary>
        /// True when the key was handed out for this item and has not run out.
        /// </summary>
        public bool ReleaseKeyIsValid(string key, string id)
        {
            return !string.IsNullOrEmpty(key) && _releaseKeys.TryGetValue(key, out var entry)
                && entry.Id == id && DateTime.UtcNow < entry.ExpiresAt;
        }

        private static void Pack(string root, string itemFolder, string packPath)
        {
            using (ZipArchive archive = ZipFile.Open(packPath, ZipArchiveMode.Create))
            {
                foreach (string file in Directory.GetFiles(itemFolder, "*", SearchOption.AllDirectories))
                {
                    string entryName = Path.GetRelativePath(root, file).Replace('\\', '/');
                    archive.CreateEntryFromFile(file, entryName, CompressionLevel.Fastest);
                }
            }
        }

        public void Dispose()
        {
            if (Directory.Exists(_packFolder))
            {
                Directory.Delete(_packFolder, true);
            }
        }
    }
}
