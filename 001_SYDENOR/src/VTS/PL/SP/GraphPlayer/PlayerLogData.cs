/*
 * Holds the scenario start time and the log lines gathered by PlayerLogBlock. Both stay unset
 * until Init is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class PlayerLogData : MonoBehaviour
    {
        public DateTime ScenarioStartDate { get; private set; }
        public List<string> Logs { get; private set; }

        public void Init()
        {
            ScenarioStartDate = DateTime.Now;
            Logs = new List<string>();
        }
    }
}
