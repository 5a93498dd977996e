/*
 * Polls PlayerPrefs for a command string left under a build-specific key, turns it into a Uri and
 * queues it in CommandQueue for other code to consume. Start keeps the object across scene loads,
 * creates the queue and, on the master app, polls once. LateUpdate then polls about every two
 * seconds in the editor or on the master app, while a dedicated player destroys the handler
 * instead. Each poll reads the key and empties it at once, so a stored command is taken one time
 * only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SYDENOR.Localization;
using UnityEngine;
using UnityEngine.Rendering;

namespace SYDENOR.VTS
{
    public class CommandHandler : Singleton<CommandHandler>
    {
        const float FREQUENCE_CHECK_ARGUMENT = 2;

        public const string SINGLEINSTANCE_ARGUMENT_KEY = "SINGLEINSTANCE_ARGUMENT_KEY";

        /// <summary>
        /// The _EDITOR or _PLAYER suffix makes the editor and a built player read separate
        /// PlayerPrefs entries.
        /// </summary>
        public static string SingleInstanceArgumentKey { get { return VTSInfos.Editor ? SINGLEINSTANCE_ARGUMENT_KEY + "_" + "EDITOR" : SINGLEINSTANCE_ARGUMENT_KEY + "_" + "PLAYER"; } }

        public Queue<Uri> CommandQueue { get; private set; }

        private float _timeToCheck = 0;

        void Start()
        {
            //Make script persistant and initiate queue
            DontDestroyOnLoad(gameObject);
            CommandQueue = new Queue<Uri>();

            if (VTSEngine.APP_IS_MASTER)
                CheckProcessArgument();
        }

        private void LateUpdate()
        {
            if(VTSInfos.DedicatedPlayer)
            {
                Destroy(this.gameObject);
                return;
            }

            if (AppInfos.UnityEditor || VTSEngine.APP_IS_MASTER)
            {
                // The timer grows by Time.fixedDeltaTime on each LateUpdate call, so with a 0.02
                // step a poll comes after roughly 100 calls.
                _timeToCheck += Time.fixedDeltaTime;
                if (_timeToCheck > FREQUENCE_CHECK_ARGUMENT)
                {
                    _timeToCheck = 0;
                    CheckProcessArgument();
                }
            }
        }

        void CheckProcessArgument()
        {
            string command = PlayerPrefs.GetString(SingleInstanceArgumentKey, string.Empty);
            PlayerPrefs.SetString(SingleInstanceArgumentKey, string.Empty);
            if (!string.IsNullOrEmpty(command))
            {
                StartCoroutine(HandleCommand(command));
            }
        }

        /// <summary>
        /// Enqueues into CommandQueue, which Start creates, so this must not run before Start. It
        /// never yields a value, so StartCoroutine runs it to the end at once.
        /// </summary>
        public IEnumerator HandleCommand(string command)
        {
            if (string.IsNullOrEmpty(command))
                yield break;

            Utils.Log("Received command : "+command);

            Uri uriCommand = null;
            // A raw '#' would start a Uri fragment; escaping it keeps it in the query, so
            // ?name=a#b becomes ?name=a%23b.
            command = command.Replace("#", "%23");
            try
            {
                uriCommand = new Uri(command);
            }
            catch (UriFormatException e)
            {
                Utils.LogError(e.Message + "\n" + command);
                yield break;
            }

            CommandQueue.Enqueue(uriCommand);
        }

        void OnApplicationQuit()
        {
        }
    }
}
