/*
 * Defines a menu block whose output connectors follow its list of choices, plus the static
 * catalogue of menu layout templates. MenuBlock stores a template key and resolves it through
 * MenuBlockInfo each time TemplateInfo is read. MenuBlockInfo builds the template list and the key
 * lookup lazily on first use, and MenuTemplate holds each layout's feature flags and loads its
 * icon and preview from Resources on demand. When the project is VR-compatible, both the default
 * template and the reference check steer away from templates marked incompatible.
 */
using System.Collections.Generic;
using SYDENOR.VTS.PL.SP.GraphPlayer;
using TMPro;
using UnityEngine;

namespace SYDENOR.VTS.Graphs
{
public class MenuBlock : StatsBlock
{
    private const int DEFAULT_CHOICE_COUNT = 3;

    // Parameters
    public StringData Template { get; private set; }
    /// <summary>
    /// Looked up on every read; a key missing from the catalogue resolves to the first template,
    /// "Disk".
    /// </summary>
    public MenuTemplate TemplateInfo => MenuBlockInfo.GetTemplateInfo(Template.Value);
    public TextModel Title { get; private set; }
    public IntData TextAlignmentData { get; private set; }
    public EVerticalAlignment TextAlignment
    {
        // The stored int is cast straight to EVerticalAlignment; Init gives the parameter a
        // default of 1.
        get => (EVerticalAlignment)TextAlignmentData.Value;
        set => TextAlignmentData.Value = (int)value;
    }
    public FloatData TextSizeMultiplier { get; private set; }
    public BoolData TextShadow { get; private set; }
    public BoolData RoundCorners { get; private set; }
    public BoolData ImageUseTextColor { get; private set; }
    public BoolData PreviousChoicesAvailable { get; private set; }
    public BackgroundMediaInfo BackgroundMedia { get; private set; }
    public ObservableList<MenuChoice> Choices { get; private set; }

    public MenuBlock()
        : base("Menu")
    {
        Choices = new ObservableList<MenuChoice>();
    }

    protected override void Init(DictionaryData parameters)
    {
        base.Init(parameters);

        Template = parameters.GetOrCreate("tpl", string.Empty);

        // A block with _isNew set, or one whose key is empty, takes the default template, which
        // depends on the project's VR setting at the moment this runs.
        if (_isNew || Template.IsNullOrEmpty)
        {
            Template.Value = MenuBlockInfo.GetDefaultTemplate().key;
        }

        Title = TextModel.GetOrCreateTextModel(parameters, "t", true);
        TextAlignmentData = parameters.GetOrCreate("ta", 1);
        TextSizeMultiplier = parameters.GetOrCreate("tsm", 1.0f);
        TextShadow = parameters.GetOrCreate("tsh", false);
        RoundCorners = parameters.GetOrCreate("rc", true);
        ImageUseTextColor = parameters.GetOrCreate("iutc", false);
        PreviousChoicesAvailable = parameters.GetOrCreate("pca", true);
        BackgroundMedia = BackgroundMediaInfo.GetOrCreate(parameters, "bm");

        // Binds the stored list "c" into the Choices instance that the constructor created.
        BindUtils.Bind(parameters.GetOrCreateList("c"), Choices);

        // Adds three choices whose text comes from Loc.Format, with the numbers 1, 2 and 3 passed
        // as i + 1.
        if (_isNew || Choices.Count == 0)
        {
            for (int i = 0; i < DEFAULT_CHOICE_COUNT; i++)
            {
                MenuChoice defaultChoice = DataObject.Create<MenuChoice>(null);
                defaultChoice.Text.Set(Loc.Format("Block_Menu_ItemDefaultName", i + 1));
                Choices.Add(defaultChoice);
            }
        }
    }

    protected sealed override void InitConnectors()
    {
        AddConnector(EBlockConnectorType.Input);

        // One output per choice, counted when this runs: three default choices give one input and
        // three outputs.
        for (int i = 0; i < Choices.Count; i++)
        {
            AddConnector(EBlockConnectorType.Output);
        }
    }

    protected override void OnGetRefs(RefsCollector refs)
    {
        base.OnGetRefs(refs);
        // Example: a VR-compatible project using "Disk", whose isCompatibleVR is false, gets an
        // error suggestion; the other templates keep the true default and pass.
        if (refs.Project.VRCompatible.Value && !TemplateInfo.isCompatibleVR)
        {
            refs.AddSuggestion(ESuggestionType.Error, null, "VR_IncompatibleMenuTemplate");
        }
        refs.AddText(string.Empty, "Recap_Element_Title", Title);
        refs.AddMediaRef(BackgroundMedia.MediaReference, null);

        foreach (MenuChoice choice in Choices)
        {
            choice.GetRefs(refs);
        }
    }

    /// <summary>
    /// Returns the TMP TextAlignmentOptions corresponding to the Vertical alignment of this MenuBlock
    /// </summary>
    public TextAlignmentOptions GetTextAlignmentAsUnityTextAlignment()
    {
        switch (TextAlignment)
        {
            case EVerticalAlignment.Top:
                return TextAlignmentOptions.Top;
            case EVerticalAlignment.Bottom:
                return TextAlignmentOptions.Bottom;
            // Any value other than Top or Bottom, including ints outside the enum, maps to Center.
            default:
                return TextAlignmentOptions.Center;
        }
    }
}

public class MenuBlockInfo : BlockInfoContainer<MenuBlock, PlayerMenuBlock>
{
    /// <summary>
    /// Shared by every MenuBlockInfo; all three stay null until LoadTemplateInfos runs.
    /// </summary>
    private static List<MenuTemplate> _templateByOrder = null;
    private static Dictionary<string, MenuTemplate> _templatesByKey = null;
    private static MenuTemplate _defaultTemplate = null;

    public override void Init()
    {
        base.Init();
        EnsureTemplatesAreLoaded();
    }

    private static void EnsureTemplatesAreLoaded()
    {
        // _defaultTemplate also serves as the loaded flag, because LoadTemplateInfos sets it right
        // after building the list.
        if (_defaultTemplate == null)
        {
            LoadTemplateInfos();
        }
    }

    private static void LoadTemplateInfos()
    {
        _templateByOrder = new List<MenuTemplate>()
        {
            new MenuTemplate("Disk"){
                // Disk is the only template here that sets isCompatibleVR to false; any feature
                // flag a template leaves unset stays false.
                allowTitle = true,
                allowImages = true,
                allowImageUseTextColor = true,
                isCompatibleVR = false,
            },
            new MenuTemplate("SideList"){
                allowTitle = true,
                allowImages = false
            },
            new MenuTemplate("CenterList"){
                allowTitle = true,
                allowImages = false
            },
            new MenuTemplate("Grid"){
                allowTitle = true,
                allowImages = true,
                allowTextAlignement = true,
                allowTextShadow = true,
                allowRoundCorners = true,
                allowImageUseTextColor = false
            },
            new MenuTemplate("Columns"){
                allowTitle = true,
                allowImages = true,
                allowTextAlignement = true,
                allowTextShadow = true,
                allowRoundCorners = true,
                allowImageUseTextColor = false
            },
            new MenuTemplate("FullColumns"){
                allowTitle = false,
                allowImages = true,
                allowTextAlignement = true,
                allowTextShadow = true,
                allowImageUseTextColor = false,
                allowRoundCorners = false
            },
        };

        // The first entry is both the fallback for unknown keys and the non-VR default, so
        // reordering the list changes both.
        _defaultTemplate = _templateByOrder[0];

        _templatesByKey = new Dictionary<string, MenuTemplate>();

        foreach (MenuTemplate t in _templateByOrder)
        {
            // The keys here are distinct; a repeated key would make the later template replace the
            // earlier one in the lookup.
            _templatesByKey[t.key] = t;
        }
    }

    public static List<MenuTemplate> GetAllTemplates()
    {
        EnsureTemplatesAreLoaded();
        // Returns the shared list itself, so a caller that changes it also changes the list
        // GetDefaultTemplate searches.
        return _templateByOrder;
    }

    public static MenuTemplate GetTemplateInfo(string key)
    {
        EnsureTemplatesAreLoaded();
        if (_templatesByKey.TryGetValue(key, out MenuTemplate ret))
        {
            return ret;
        }
        else
        {
            return _defaultTemplate;
        }
    }

    public static MenuTemplate GetDefaultTemplate()
    {
        EnsureTemplatesAreLoaded();
        // Checks Exists and Project before reading VRCompatible, so with no engine or no open
        // project it falls back to the first template.
        if (PersistentSingleton<VTSEngine>.Exists
            && PersistentSingleton<VTSEngine>.Instance.Project != null
            && PersistentSingleton<VTSEngine>.Instance.Project.VRCompatible.Value)
        {
            // In a VR project this returns the first compatible entry, "SideList", because "Disk"
            // is excluded.
            return _templateByOrder.Find(t => t.isCompatibleVR);
        }
        else
        {
            return _defaultTemplate;
        }
    }
}

public class MenuTemplate
{
    public string key;

    private Sprite _icon;
    private Texture2D _preview;

    // Features
    public bool allowTitle;
    public bool allowImages;
    public bool allowTextAlignement;
    public bool allowTextShadow;
    public bool allowRoundCorners;
    public bool allowImageUseTextColor;

    // quality setting
    public float expectedImageRatio = 1f;
    /// <summary>
    /// Defaults to true, so a template counts as VR-compatible unless it sets this to false.
    /// </summary>
    public bool isCompatibleVR = true;

    public Sprite Icon
    {
        get
        {
            // Loaded once and cached; a failed Resources.Load leaves null, so the load is tried
            // again on the next read.
            if (_icon == null)
            {
                _icon = Resources.Load<Sprite>(GetAssetName("Icon"));
            }
            return _icon;
        }
    }

    public Texture2D Preview
    {
        get
        {
            if (_preview == null)
            {
                _preview = Resources.Load<Texture2D>(GetAssetName("Preview"));
            }
            return _preview;
        }
    }

    public MenuTemplate(string key)
    {
        this.key = key;
    }

    public string GetAssetName(string suffix)
    {
        // Example: key "Grid" with suffix "Icon" gives "MenuTemplate_Grid_Icon".
        return "MenuTemplate_" + key + "_" + suffix;
    }
}
}
