/*
 * Parameterless delegate type that returns a DataRoot each time it is invoked.
 */
namespace SYDENOR
{
    public delegate DataRoot DataRootProvider();
}
