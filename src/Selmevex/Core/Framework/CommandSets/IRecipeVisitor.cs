using System;
using System.Collections.Generic;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// Walks the settings of a recipe action; each call hands over a setting's key, its value and
    /// a callback that writes a recipe value back.
    /// </summary>
    public interface IRecipeVisitor
    {
        void VisitSimplePreference<T>(ActionInfo owningActionInfo, FormatId formatId, PreferenceKeyAttribute key, T value, Action<T> setValue);

        void VisitFilenamePreference(ActionInfo owningActionInfo, FormatId formatId, PreferenceKeyAttribute key, string value, Action<string> setValue);

        void VisitArrayOfFilenamesPreference(ActionInfo owningActionInfo, FormatId formatId, PreferenceKeyAttribute key, IEnumerable<string> value, Action<IEnumerable<string>> setValue);
    }
}
