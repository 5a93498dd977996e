using UnityEngine;
using SYDENOR.VTS.PL.SP;

namespace SYDENOR.VTS
{
    // NEVER remove these values !!! (It could break old projects)
    public enum EVarUpdateFrequency
    {
        /// <summary>
        /// Explicit numbers are stored in projects, so new modes must take fresh numbers rather
        /// than reuse or reorder.
        /// </summary>
        Never = 0, AtStart = 1, EachFrame = 2, EachSecond = 3, AtScoreChange = 4

    }

    public enum EVideoPlayMode
    {
        /// <summary>
        /// Explicit values keep saved video modes stable if members are added.
        /// </summary>
        Once = 0,
        OnceThenKeep = 1,
        Loop = 2,
        WaitEnd = 3
    }

    /// <summary>
    /// Interface for categories or scenaries configs.
    /// It is used to manage custom slots as we need a way to get those config lists so that we can treat those slots in a uniform way.
    /// </summary>
    public interface ISceneryConfig
    {
        /// <summary>
        /// The scenery in which the slot is created
        /// </summary>
        StringData ID { get; }

        /// <summary>
        /// Shared config reached through this interface so category and scenery slots are treated
        /// alike.
        /// </summary>
        SceneryConfig Config { get; }

		bool UseCatalog { get; }

		string CatalogID { get;}

		/// <summary>
		/// The matching CScenery from the catalog. If UseCatalog is false, GetCScenery will return null.
		/// </summary>
		SYDENOR.VTS.Catalog.CScenery GetCScenery();

        /// <summary>
        /// Lets callers skip custom slot handling when a config has none.
        /// </summary>
        bool HasCustomMediaSlots();

    }
}
