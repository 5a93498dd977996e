/*
 * Declares small interfaces for project elements: gathering references into a RefsCollector,
 * holding a Project, exposing a DataRef, and reporting selection.
 */
using SYDENOR.VTS.Graphs;
using SYDENOR.VTS.Medias;

namespace SYDENOR.VTS
{
	public interface IRefCollectable
    {
        void GetRefs(RefsCollector refs);
    }

	public interface IProjectElement
	{
		Project Project { get; set; }
	}

	public interface IDataRef
	{
		DataRef Reference { get; }
	}

	public interface ISelectableSceneElement
	{
		bool IsSelected { get; }
	}

}
