/*
 * Enums for spreadsheet update modes, term asset types and translation flags.
 */
using System;
using UnityEngine;
using System.Runtime.CompilerServices;
using I2.Loc;

namespace I2.Loc
{
    public enum eSpreadsheetUpdateMode { None, Replace, Merge, AddNewTerms };
    public enum eTermType { Text, Font, Texture, AudioClip, GameObject, Sprite, TextMeshPFont, Object}
    public enum TranslationFlag : byte
    {
        AutoTranslated_Normal = 1,
        AutoTranslated_Touch  = 2,
        /// <summary>
        /// 255 sets every bit, so it covers both 1 and 2.
        /// </summary>
        AutoTranslated_All    = 255
    }
}
