/*
 * Defines the XML shape of a content manifest for XmlSerializer. The root holds name, package,
 * version and language attributes, an engine version, landscape and portrait resolutions, and a
 * list of episodes. Each episode holds chapters, and each chapter lists assets by hash and path.
 * GetAssets flattens every chapter's asset list into one list with one entry per path and caches
 * it in m_assets. GetHash and GetAsset then search that cached list linearly.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace QuavoTo
{
    [XmlType("manifest")]
    public class QuavoToManifest
    {
        [XmlAttribute("name")]
        public string Name;

        [XmlAttribute("package")]
        public string PackageName;

        [XmlAttribute("version")]
        public string Version;

        [XmlAttribute("lang")]
        public string Lang;

        [XmlElement("engine")]
        public EngineManifest Engine;

        [XmlElement("landscape")]
        public ResolutionManifest Landscape;

        [XmlElement("portrait")]
        public ResolutionManifest Portrait;

        [XmlArray("episodes")]
        public List<EpisodeManifest> Episodes;

        /// <summary>
        /// Cache filled on the first GetAssets call and only assigned there, so changes to Episodes
        /// after that first call are not reflected.
        /// </summary>
        private List<AssetManifest> m_assets;

        public List<AssetManifest> GetAssets()
        {
            if (m_assets == null)
            {
                // Keying by path removes duplicates. When two chapters list the same path, the one
                // met later in episode and chapter order overwrites the earlier entry.
                var assets = new Dictionary<string, AssetManifest>();

                // Expects Episodes and every nested Chapters and Assets list to be non-null; a
                // null list throws NullReferenceException while the cache is being built.
                foreach (var episode in Episodes)
                {
                    foreach (var chapter in episode.Chapters)
                    {
                        foreach (var asset in chapter.Assets)
                        {
                            // Assets with a null or empty path are left out of the cache entirely,
                            // so GetHash and GetAsset can never find them.
                            if (!string.IsNullOrEmpty(asset.Path))
                            {
                                assets[asset.Path] = asset;
                            }
                        }
                    }
                }

                m_assets = assets.Values.ToList();
            }

            return m_assets;
        }

        /// <summary>
        /// Uses ordinal, case-sensitive equality. Because paths are unique after deduplication, at
        /// most one entry can match. Returns string.Empty rather than null when the key is not
        /// found.
        /// </summary>
        public string GetHash(string assetKey)
        {
            var assets = GetAssets();
            foreach (var asset in assets)
            {
                if (string.Equals(asset.Path, assetKey))
                {
                    return asset.Hash;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Same search as GetHash, but returns the whole entry, or null when no asset has that
        /// exact path.
        /// </summary>
        public AssetManifest GetAsset(string assetKey)
        {
            var assets = GetAssets();
            foreach (var asset in assets)
            {
                if (string.Equals(asset.Path, assetKey))
                {
                    return asset;
                }
            }
            return null;
        }

    }

    [XmlType("engine")]
    public class EngineManifest
    {
        [XmlAttribute("version")]
        public string Version;
    }

    [XmlType("resolution")]
    public class ResolutionManifest
    {
        [XmlAttribute("w")]
        public float width;

        [XmlAttribute("h")]
        public float height;

        [XmlAttribute("available")]
        public bool available;
    }

    [XmlType("episode")]
    public class EpisodeManifest
    {
        [XmlAttribute("id")]
        public int EpisodeId;

        [XmlAttribute("name")]
        public string Name;

        [XmlArray("chapters")]
        public List<ChapterManifest> Chapters;
    }

    [XmlType("chapter")]
    public class ChapterManifest
    {
        [XmlAttribute("id")]
        public int ChapterId;

        [XmlAttribute("name")]
        public string Name;

        [XmlAttribute("hash")]
        public string Hash;

        [XmlAttribute("path")]
        public string Path;

        [XmlAttribute("canvas")]
        public string Canvas;

        [XmlArray("assets")]
        public List<AssetManifest> Assets;

    }

    [XmlType("asset")]
    public class AssetManifest
    {
        [XmlAttribute("hash")]
        public string Hash;

        [XmlAttribute("path")]
        public string Path;

    }

}
