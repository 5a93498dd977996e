/*
 * Per-scene registry of interactive zones, stored in the scene's additional data. Zones is the
 * persisted list of ID and name records that edit zones refer to. LastEditedEditZones is an
 * in-memory cache of edit-zone copies keyed by zone ID and is not bound to the data. Most static
 * helpers come in pairs, one taking a Scene and one using VTSEngine.Instance.Scene, and they reach
 * the registry through Get(scene).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
    public class InteractiveZoneGlobalData : AdditionalDataObject
    {
        public ObservableList<InteractiveZoneData> Zones { get; private set; }

        public Dictionary<string, EditInteractiveZoneData> LastEditedEditZones { get; private set; } // save editZone (not in set object)

        public InteractiveZoneGlobalData()
        {
            Zones = new ObservableList<InteractiveZoneData>();
            LastEditedEditZones = new Dictionary<string, EditInteractiveZoneData>();
        }

        /// <summary>
        /// Each zone name is reported as non-localised text, after the base references.
        /// </summary>
        public override void GetRefs(RefsCollector refs)
        {
            base.GetRefs(refs);

            foreach (var item in Zones)
            {
                refs.AddNotLocalizedText(item.Name, true);
            }
        }

        public static InteractiveZoneGlobalData Get()
        {
            return Get(VTSEngine.Instance.Scene);
        }
        public static InteractiveZoneGlobalData Get(Scene scene)
        {
            return scene.AdditionalData.Get<InteractiveZoneGlobalData>();
        }

        protected override void Create(bool isNew)
        {
            Data.Remove("l"); // LastEditedEditZones: changed name

            Data.Remove("LastEditedEditZones"); // LastEditedEditZones: not saved anymore

            BindUtils.Bind(Data.GetOrCreateList("z", "Zones"), this.Zones);
        }

        public static InteractiveZoneData GetZoneByID(string zoneID, bool createIfNotExists = false)
        {
            return GetZoneByID(VTSEngine.Instance.Scene, zoneID, createIfNotExists);
        }
        /// <summary>
        /// Returns the first zone with a matching ID. With createIfNotExists, a missing ID is added
        /// as a new zone under that exact ID with the default name; otherwise the result is null.
        /// </summary>
        public static InteractiveZoneData GetZoneByID(Scene scene, string zoneID, bool createIfNotExists = false)
        {
            var zones = Get(scene).Zones;

            InteractiveZoneData zoneData = zones.Find(z => z.ID.Value == zoneID);
            if (zoneData == null && createIfNotExists)
            {
                zoneData = new InteractiveZoneData();
                zoneData.Create(null);
                zoneData.ID.Value = zoneID;

                zones.Add(zoneData);
            }
            return zoneData;
        }

        public static string GetZoneName(string zoneID)
        {
            // Returns null, not an empty string, when the ID is unknown.
            InteractiveZoneData zone = Get().Zones.Find(z => z.ID.Value == zoneID);
            return zone == null ? null : zone.Name.Value;
        }

        /// <summary>
        /// Tries the name as is, then appends " 2", " 3" and so on until no zone has it, e.g. with
        /// "Zone" and "Zone 2" taken it returns "Zone 3".
        /// </summary>
        public string GetUniqueName(string name)
        {
            string newName;
            int i = 0;
            do
            {
                newName = name + (++i < 2 ? "" : " " + i);
            } while (Zones.ContainsOne(Z => Z.Name.Value == newName));
            return newName;
        }

        /// <summary>
        /// Accepts a name held by at most one zone, so a zone's own current name passes while a
        /// name shared by two zones does not.
        /// </summary>
        public bool IsUniqueName(string name)
        {
            return Zones.FindAll(Z => Z.Name.Value == name).Count < 2;
        }

        public static InteractiveZoneData AddNewZone(string zoneName)
        {
            return AddNewZone(VTSEngine.Instance.Scene, zoneName);
        }
        /// <summary>
        /// Appends a zone with a newly generated ID; the name is used as given, with no uniqueness
        /// check.
        /// </summary>
        public static InteractiveZoneData AddNewZone(Scene scene, string zoneName)
        {
            InteractiveZoneData newData = DataObject.Create<InteractiveZoneData>(null);
            newData.Name.Value = zoneName;

            Get(scene).Zones.Add(newData);
            return newData;
        }

        public static InteractiveZoneData AddIfNewZone(string zoneID, string zoneName, out bool isNew)
        {
            return AddIfNewZone(VTSEngine.Instance.Scene, zoneID, zoneName, out isNew);
        }
        /// <summary>
        /// An existing zone with this ID is returned unchanged, keeping its own name, and isNew is
        /// false; otherwise a zone with exactly this ID and name is appended.
        /// </summary>
        public static InteractiveZoneData AddIfNewZone(Scene scene, string zoneID, string zoneName, out bool isNew)
        {
            var zones = Get(scene).Zones;

            InteractiveZoneData data = zones.Find(z => z.ID.Value == zoneID);
            if (data != null)
            {
                isNew = false;
                return data;
            }

            data = DataObject.Create<InteractiveZoneData>(null);
            data.ID.Value = zoneID;
            data.Name.Value = zoneName;

            zones.Add(data);
            isNew = true;
            return data;
        }

        public static InteractiveZoneData InsertNewZone(int index, string zoneName)
        {
            return InsertNewZone(VTSEngine.Instance.Scene, index, zoneName);
        }
        /// <summary>
        /// Like AddNewZone, but inserts the zone at the given list position.
        /// </summary>
        public static InteractiveZoneData InsertNewZone(Scene scene, int index, string zoneName)
        {
            InteractiveZoneData newData = DataObject.Create<InteractiveZoneData>(null);
            newData.Name.Value = zoneName;

            Get(scene).Zones.Insert(index, newData);
            return newData;
        }

        public static void RemoveZone(string ID)
        {
            RemoveZone(VTSEngine.Instance.Scene, ID);
        }
        /// <summary>
        /// Removes the zone if present and always drops its cached last edit; edit zones in blocks
        /// that still use the ID are not touched.
        /// </summary>
        public static void RemoveZone(Scene scene, string ID)
        {
            InteractiveZoneGlobalData globalData = Get(scene);
            var zones = globalData.Zones;

            InteractiveZoneData zone = zones.Find(z => z.ID.Value == ID);
            if (zone != null)
                zones.Remove(zone);

            var lastEdited = globalData.LastEditedEditZones;
            lastEdited.Remove(ID);
        }

        public static void RegisterEditZone(EditInteractiveZoneData editZone)
        {
            RegisterEditZone(VTSEngine.Instance.Scene, editZone);
        }
        /// <summary>
        /// Caches a separate EditInteractiveZoneData built from a clone of editZone's data, keyed
        /// by its ZoneID; a later call for the same ID replaces the entry.
        /// </summary>
        public static void RegisterEditZone(Scene scene, EditInteractiveZoneData editZone)
        {
            var LastEdited = Get(scene).LastEditedEditZones;

            var copy = new EditInteractiveZoneData();
            copy.Create(editZone.Data.Clone());
            LastEdited[copy.ZoneID.Value] = copy;
        }

        public static EditInteractiveZoneData GetLastEditZone(string id)
        {
            return GetLastEditZone(VTSEngine.Instance.Scene, id);
        }
        /// <summary>
        /// Returns null when nothing was registered for the ID.
        /// </summary>
        public static EditInteractiveZoneData GetLastEditZone(Scene scene, string id)
        {
            Get(scene).LastEditedEditZones.TryGetValue(id, out EditInteractiveZoneData data);
            return data;
        }

        /// <summary>
        /// Reference resolution used by Rect and GetScreenRatio; nothing in this code assigns it.
        /// </summary>
        public static Vector2 ScreenReferenceSize { get; private set; } = new Vector2(1920, 1080);
    }
}
