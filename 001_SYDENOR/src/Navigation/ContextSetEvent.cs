/*
 * Handler given the previous and the new navigation context when one is set.
 */
namespace SYDENOR.Navigation
{
    public delegate void ContextSetEvent(NavigationContext previousContext, NavigationContext newContext);
}
