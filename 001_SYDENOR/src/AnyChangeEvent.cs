/*
 * Handler type that receives only the observable list that changed, with no further detail.
 */
namespace SYDENOR
{
    public delegate void AnyChangeEvent<Y>(IObservableList<Y> sender);
}
