/*
 * Exposes typed access fields backed by the DataObject's Data store. Create binds each property to
 * a stored entry with an empty string or zero as its default.
 */
using UnityEngine;

namespace SYDENOR.VTS
{
    public class AccessData : DataObject
    {
        public StringData Login { get; private set; }
        public StringData GameID { get; private set; }
        public StringData AccessDate { get; private set; }
        public IntData OrganizationId {get; private set;}
        public IntData TrainingSessionId {get; private set;}
        public StringData CourseId {get; private set;}
        public bool IsFromPerform {
            get {
                // All three values must be set. Example: OrganizationId 3 and TrainingSessionId 7
                // with an empty CourseId gives false.
                return OrganizationId.Value>0&&TrainingSessionId.Value>0&&!string.IsNullOrEmpty(CourseId.Value);
            }
        }

        /// <summary>
        /// The store keys come from nameof, so renaming a property also changes the key it reads
        /// and writes.
        /// </summary>
        protected override void Create(bool isNew)
        {
            Login = Data.GetOrCreate(nameof(Login), string.Empty);
            GameID = Data.GetOrCreate(nameof(GameID), string.Empty);
            AccessDate = Data.GetOrCreate(nameof(AccessDate), string.Empty);
            OrganizationId =Data.GetOrCreate(nameof(OrganizationId),  0);
            TrainingSessionId=Data.GetOrCreate(nameof(TrainingSessionId),  0);
            CourseId=Data.GetOrCreate(nameof(CourseId),  string.Empty);
        }
    }
}
