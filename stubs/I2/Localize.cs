// Stand-in for the I2 Localization plug-in: the Localize component that shows a term's translation on its object's Text.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        internal static readonly List<Localize> Active = new List<Localize>();

        // An engine reset ends every object without disabling it.
        static Localize() { EngineHost.Resetting += () => Active.Clear(); }

        /// <summary>The translation being applied; a callback may change it before it is shown.</summary>
        public static string MainTranslation;

        public string Term;

        /// <summary>Called after MainTranslation is found and before it is shown (the plug-in's localize callback).</summary>
        public Action LocalizeCallBack;

        string lastLanguage;

        void OnEnable()
        {
            if (!Active.Contains(this)) Active.Add(this);
            OnLocalize();
        }

        void OnDisable()
        {
            Active.Remove(this);
        }

        internal void OnLocalize(bool Force = false)
        {
            string language = LocalizationManager.CurrentLanguage;
            if (!Force && language == lastLanguage) return;
            lastLanguage = language;
            if (string.IsNullOrEmpty(Term)) return;
            MainTranslation = LocalizationManager.GetTermTranslation(Term);
            if (LocalizeCallBack != null) LocalizeCallBack();
            var text = GetComponent<Text>();
            if (text != null && MainTranslation != null) text.text = MainTranslation;
        }
    }
}
