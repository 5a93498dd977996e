using UnityEngine;


namespace SYDENOR.VTS.Graphs
{
}
