/*
 * Storage contract: save a string, read it back, or clear it.
 */
using UnityEngine;

namespace SYDENOR
{
    public interface IIOWrapper
    {
        void Save(string content);

        string Read();

        void Clear();
    }
}
