/*
 * Reads and edits a TextModel's text, reformulation and speech in the language of the current
 * context. Every public method passes a delegate to TextModelAction, which picks the language code
 * and calls the delegate with it. The code is the app language for app texts and the project's
 * context ID otherwise. It is "EN" outside play mode on the main thread, or when resolving the
 * language throws.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SYDENOR.VTS
{
    public static class TextModelExtensions
    {
        public static StringData GetText(this TextModel model, bool createIfNotExists = true)
        {
            return model.GetTextForCurrentContext(false, createIfNotExists);
        }

        public static StringData GetAppText(this TextModel model, bool createIfNotExists = true)
        {
            return model.GetTextForCurrentContext(true, createIfNotExists);
        }

        private static StringData GetTextForCurrentContext(this TextModel model, bool app, bool createIfNotExists = true)
        {
            return TextModelAction(app, createIfNotExists, model.GetText);
        }

        public static StringData GetReformulation(this TextModel model, bool createIfNotExists = false)
        {
            // The reformulation lookup always asks the model to create a reformulation, while
            // createIfNotExists defaults to false here.
            return TextModelAction(app: false, createIfNotExists, (s, b) => model.GetReformulation(s, b, createReformulation: true));
        }

        public static string GetSpeech(this TextModel model)
        {
            return TextModelAction(app: false, createIfNotExists: false, (s, _) => model.GetSpeech(s));
        }

        public static bool HasReformulation(this TextModel model)
        {
            return TextModelAction(app: false, createIfNotExists: false, (s, _) => model.HasReformulation(s));
        }

        public static bool RemoveReformulation(this TextModel model)
        {
            return TextModelAction(app: false, createIfNotExists: false, (s, _) => model.RemoveReformulation(s));
        }

        private static T TextModelAction<T>(bool app, bool createIfNotExists, Func<string, bool, T> func)
        {
            // Outside play mode on the main thread, the engine singletons are not read and English
            // is used directly.
            if (MainThreadDispatch.MainThreadDispatcher.IsInMainThread() && Application.isPlaying == false)
                return func("EN", createIfNotExists);
            try
            {
                string lang = app ? PersistentSingleton<Localization.LocalizationManager>.Instance.GetLanguage("APP") : PersistentSingleton<VTSEngine>.Instance.Project.ContextID.Value;
                return func(lang, createIfNotExists);
            }
            catch
            {
                // Any exception inside the try lands here, including one thrown by func itself,
                // which then runs a second time with English.
                return func("EN", createIfNotExists);
            }
        }

    }
}
