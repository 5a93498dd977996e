/*
 * Defines a block between one input and one output that holds a list of ResourceState entries,
 * each pairing a reference string with a boolean new state.
 */
using SYDENOR.VTS;
using SYDENOR.VTS.PL.SP.GraphPlayer;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
public class ResourceBlock : Block
{
    public ObservableList<ResourceState> ResourceStates { get; private set; }

    public ResourceBlock()
        : base("Resource")
    {
        ResourceStates = new ObservableList<ResourceState>();
    }

    protected override void Init(DictionaryData parameters)
    {
        BindUtils.Bind(parameters.GetOrCreateList("r", "ResourceStates"), ResourceStates);

        // Init leaves at least one state by adding a blank ResourceState when the bound list is
        // empty.
        if (ResourceStates.Count == 0)
        {
            ResourceStates.Add(DataObject.Create<ResourceState>(null));
        }
    }

    protected override void InitConnectors()
    {
        AddConnector(EBlockConnectorType.Input);
        AddConnector(EBlockConnectorType.Output);
    }
}

public class ResourceBlockInfo : BlockInfoContainer<ResourceBlock, PlayerResourceBlock>
{ }

public class ResourceState : DataObject
{
    public StringData Reference { get; private set; }
    public BoolData NewState { get; private set; }

    protected override void Create(bool isNew)
    {
        Reference = Data.GetOrCreate("r", "Reference", string.Empty);
        // Defaults to true.
        NewState = Data.GetOrCreate("v", "IsVisible", true);
    }
}
}
