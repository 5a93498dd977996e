
/*
 * Binds a UIMediaPreview's media path as an observable string: reads return the path, writes call
 * SetMedia, and the preview's change event feeds OnUpdateSource.
 */
namespace SYDENOR.VTS.Medias
{
    public class ObservableMediaTexture : ObservableBehaviour<string, UIMediaPreview>
    {
        public override string Value
        {
            get => Target.MediaPath;
            set => Target.SetMedia(value);
        }

        protected override void OnInit()
        {
            Target.OnValueChanged.AddListener(OnUpdateSource);
        }
    }
}
