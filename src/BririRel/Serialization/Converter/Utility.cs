/*
 * Shared helpers for the deserialization code: regex patterns for variable keys, dialog battle
 * keys and interaction entry ids, with Try-style parsers that split them into named parts. Short
 * variable keys are turned into full paths with a battle, temporary or interactable prefix. Other
 * helpers parse colours, map comparison and manipulation operator strings to int delegates, and
 * copy definitions or requirements with a three-digit number inserted after an interactable id in
 * their keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BririRel.Serialization.Schema;
using BririRel.SkillSystem;
using UnityEngine;

namespace BririRel.Serialization.Converter
{
    public static class Utility
    {
        /// <summary>
        /// Matches "btl" followed by one or more "/segment" parts of letters, digits or
        /// underscores, so "btl/hp" matches and "btl" alone does not; StateHolder captures the
        /// "btl" prefix.
        /// </summary>
        public static readonly Regex DialogBattleVariableKeyPattern = new Regex(@"^(?<StateHolder>btl)(/[A-Za-z0-9_]+)+$",
            RegexOptions.Compiled);

        /// <summary>
        /// Same shape as the battle pattern but with a "tmp" prefix; QualifyDialogBattleVariableKey
        /// uses the length of its StateHolder group to swap the prefix.
        /// </summary>
        public static readonly Regex TemporaryVariableKeyPattern = new Regex(@"^(?<StateHolder>tmp)(/[A-Za-z0-9_]+)+$",
            RegexOptions.Compiled);

        /// <summary>
        /// All three captures share the group name "rgb", so the group's Captures hold the values
        /// in order: "rgb(1, 0.5, 0)" gives "1", "0.5" and "0".
        /// </summary>
        public static readonly Regex RgbColorStringPattern = new Regex(
            @"^rgb\((?<rgb>.+),[ ]?(?<rgb>.+),[ ]?(?<rgb>.+)\)$",
            RegexOptions.Compiled);

        /// <summary>
        /// The alternation splits the anchors: ^ binds only the prefixed branch and $ only the
        /// "$this" branch. So "ia/door/open" matches through its prefix and fills interactableId,
        /// while "$this/open" fills autofill.
        /// </summary>
        public static readonly Regex InteractableVariableKeyPattern = new Regex(
            @"^(ia|itm|skl|col)/(?<interactableId>[A-Za-z0-9_]+)|(?<autofill>\$this)/[A-Za-z0-9_]+$",
            RegexOptions.Compiled);

        /// <summary>
        /// The character id is one segment and the battle id may contain slashes, so
        /// "hero/act1/intro" gives characterId "hero" and dialogBattleId "act1/intro".
        /// </summary>
        public static readonly Regex DialogBattleKeyPattern = new Regex(
            @"^(?<characterId>[A-Za-z0-9_]+)/(?<dialogBattleId>[A-Za-z0-9_/]+)$",
            RegexOptions.Compiled);

        /// <summary>
        /// The ActionType names joined with '|', for use as a regex alternation in the entry id
        /// pattern.
        /// </summary>
        public static readonly string ActionTypesRegexAndCombined =
            $"{string.Join("|", Enum.GetNames(typeof(ActionType)))}";

        /// <summary>
        /// The "interactableId/actionType/" prefix and the entry id are both optional, so this
        /// regex matches every string, if need be with an empty match at the start. For
        /// "door/X/start", where X is an ActionType name, the three groups hold "door", X and
        /// "start".
        /// </summary>
        public static readonly Regex FullyQualifiedInteractionEntryIdPattern = new Regex(@"^(" +
                                                                                         @"(?<interactableId>[A-Za-z0-9_]+)/(?<actionType>" +
                                                                                         ActionTypesRegexAndCombined +
                                                                                         @")/" +
                                                                                         @")?(?<interactionEntryId>[A-Za-z0-9_/]+$)?",
            RegexOptions.Compiled);

        /// <summary>
        /// Not anchored, and it takes exactly three digits after '$': "lamp$007" gives
        /// interactableId "lamp" and number "007".
        /// </summary>
        public static readonly Regex NumericInteractableIdPattern = new Regex(
            @"(?<interactableId>[A-Za-z0-9_]+)\$(?<number>\d{3})",
            RegexOptions.Compiled);

        public static readonly char[] NumberCharArray = {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9'};

        /// <summary>
        /// The same three characters that ParseVariableType recognises.
        /// </summary>
        public static readonly char[] VariableTypeCharArray = {'+', '#', '@'};


        /// <summary>
        /// Exactly three segments, prefix/id/name; NumerateInteractableVariableKey uses the
        /// position of the id group to know where to insert.
        /// </summary>
        public static readonly Regex NumericInteractableVariableKeyPattern = new Regex(
            @"^(ia|itm|skl|col)/(?<interactableId>[A-Za-z0-9_]+)/[A-Za-z0-9_]+$",
            RegexOptions.Compiled);

        public static Dictionary<string, Color> Colors { get; } = new Dictionary<string, Color>
        {
            {"empathy", new Color(0 / 255f, 117 / 255f, 228 / 255f)},
            {"item", MakeColor(255, 204, 0)},
            {"location", MakeColor(255, 70, 0)},
            {"interactable", MakeColor(255, 70, 0)},
            {"collectible", MakeColor(255, 70, 0)},
            {"skill", MakeColor(255, 70, 0)},
            {"highlight", MakeColor(255, 70, 0)},
            {"person", MakeColor(0, 117, 228)},
            {"cactus", MakeColor(73, 209, 0)},
            {"thoughts", MakeColor(77, 124, 30)}
        };


        /// <summary>
        /// Parses with Unity's ColorUtility.TryParseHtmlString, for example "#FF4600", and throws
        /// ArgumentException when it cannot parse the string.
        /// </summary>
        public static Color MakeColor(string hex)
        {
            if (!ColorUtility.TryParseHtmlString(hex, out var color))
                throw new ArgumentException("Not a hex string");
            return color;
        }

        /// <summary>
        /// Converts 0–255 components to Unity's 0–1 range: (255, 204, 0) gives (1, 0.8, 0).
        /// </summary>
        public static Color MakeColor(int r, int g, int b)
        {
            return new Color(r / 255f, g / 255f, b / 255f);
        }

        /// <summary>
        /// "btl/..." keys and prefixed interactable keys come back unchanged. "tmp/a/b" becomes
        /// "btl/a/b" by replacing the three-character StateHolder. Any other key, for example "hp",
        /// becomes "btl/hp".
        /// </summary>
        public static string QualifyDialogBattleVariableKey(this string unqualifiedKey)
        {
            if (DialogBattleVariableKeyPattern.IsMatch(unqualifiedKey) ||
                InteractableVariableKeyPattern.IsMatch(unqualifiedKey)) return unqualifiedKey;

            if (TemporaryVariableKeyPattern.IsMatch(unqualifiedKey))
            {
                var match = TemporaryVariableKeyPattern.Match(unqualifiedKey);
                return "btl" + unqualifiedKey.Substring(match.Groups["StateHolder"].Length);
            }

            return "btl/" + unqualifiedKey;
        }

        /// <summary>
        /// Returns a new Phrase in which every '$' in the text is replaced by the qualifier;
        /// speaker, define and events are passed through unchanged.
        /// </summary>
        public static Phrase QualifyPhrase(this Phrase phrase, string qualifier)
        {
            return new Phrase(
                phrase.speaker,
                phrase.phrase.Replace("$", qualifier),
                phrase.define,
                phrase.events);
        }

        /// <summary>
        /// If the whole string does not match, the result is black and false. The non-short-circuit
        /// '&amp;' runs all three TryParse calls, so r, g and b are all assigned. A component that
        /// fails to parse is left at 0, and the colour is still built but false is returned. Values
        /// are used as they are, on Unity's 0–1 scale, and are not divided by 255.
        /// </summary>
        public static bool TryParseRgb(string colorString, out Color color)
        {
            var match = RgbColorStringPattern.Match(colorString);
            if (!match.Success)
            {
                color = Color.black;
                return false;
            }

            var colorArray = match.Groups["rgb"].Captures.Cast<Capture>().Select(capture => capture.Value).Take(3).ToArray();


            var parsedSuccessfully = float.TryParse(colorArray[0], out var r) &
                                     float.TryParse(colorArray[1], out var g) &
                                     float.TryParse(colorArray[2], out var b);

            color = new Color(r, g, b);
            return parsedSuccessfully;
        }

        /// <summary>
        /// "tmp/..." keys and keys with an interactable prefix stay as they are, "$this/..." is
        /// expanded with the given id, and any other key such as "open" gets
        /// "ia/&lt;interactableId&gt;/" in front.
        /// </summary>
        public static string QualifyInteractableVariableKey(this string unqualifiedKey, string interactableId)
        {
            var match = InteractableVariableKeyPattern.Match(unqualifiedKey);

            if (TemporaryVariableKeyPattern.IsMatch(unqualifiedKey)) return unqualifiedKey;

            if (match.Success)
            {
                if (match.Groups["interactableId"].Success) return unqualifiedKey;
                // "$this/open" with interactableId "door" becomes "ia/door/open", as "open" does.
                if (match.Groups["autofill"].Success) return unqualifiedKey.Replace("$this", "ia/" + interactableId);
                // A successful match always sets either interactableId or autofill, so this branch
                // is only a guard.
                Debug.LogError("This case should NEVER happen!");
                return unqualifiedKey;
            }

            return "ia/" + interactableId + "/" + unqualifiedKey;
        }

        /// <summary>
        /// Both outputs are null when the key does not match, for example "hero" without a slash.
        /// </summary>
        public static bool TryParseDialogBattleKeyPattern(string dialogBattleKey, out string characterId,
            out string dialogBattleId)
        {
            var match = DialogBattleKeyPattern.Match(dialogBattleKey);
            characterId = match.Success ? match.Groups["characterId"].Value : null;
            dialogBattleId = match.Success ? match.Groups["dialogBattleId"].Value : null;

            return match.Success;
        }

        /// <summary>
        /// Because the pattern matches every string, the outcome comes from its groups. "start"
        /// gives only interactionEntryId "start", and "door/start" has no action type, so the whole
        /// text "door/start" becomes the entry id. An empty string returns true with all three
        /// outputs null.
        /// </summary>
        public static bool TryParseFullyQualifiedInteractionEntryIdPattern(string fullyQualifiedInteractionEntryId,
            out string interactableId, out ActionType? actionType, out string interactionEntryId)
        {
            var match = FullyQualifiedInteractionEntryIdPattern.Match(fullyQualifiedInteractionEntryId);
            interactableId = match.Groups["interactableId"].Success ? match.Groups["interactableId"].Value : null;
            // The actionType group can only capture a name from the ActionType alternation, so
            // Enum.Parse gets an enum name.
            actionType = match.Groups["actionType"].Success
                ? (ActionType?) Enum.Parse(typeof(ActionType), match.Groups["actionType"].Value)
                : null;
            interactionEntryId =
                match.Groups["interactionEntryId"].Success ? match.Groups["interactionEntryId"].Value : null;

            return match.Success &&
                   //Entweder ist interactableId und actionType vorhanden, oder keins von beidem
                   match.Groups["interactableId"].Success == match.Groups["actionType"].Success;
        }

        /// <summary>
        /// On a match, "lamp$012" gives "lamp" and 12. Without a match the whole input is passed
        /// back as interactableId and number is null.
        /// </summary>
        public static bool TryParseNumericInteractableId(string numericInteractableId, out string interactableId,
            out int? number)
        {
            var match = NumericInteractableIdPattern.Match(numericInteractableId);
            interactableId = match.Success ? match.Groups["interactableId"].Value : numericInteractableId;
            number = match.Success ? int.Parse(match.Groups["number"].Value) : (int?) null;

            return match.Success;
        }


        /// <summary>
        /// Maps '+', '#' and '@' to Counter, Flag and Value; any other character gives Unknown.
        /// </summary>
        public static VariableTypes ParseVariableType(char variableTypeChar)
        {
            switch (variableTypeChar)
            {
                case '+':
                    return VariableTypes.Counter;
                case '#':
                    return VariableTypes.Flag;
                case '@':
                    return VariableTypes.Value;
                default:
                    return VariableTypes.Unknown;
            }
        }


        /// <summary>
        /// A null operator means "=". The delegate is called as (lhs, rhs), so "&lt;" with (2, 5)
        /// returns true. Here "=" resolves to Utility.Equals(int, int), because the target type is
        /// Func&lt;int, int, bool&gt;. Any other string throws FormatException.
        /// </summary>
        public static Func<int, int, bool> ParseComparison(string comparisonType)
        {
            comparisonType = comparisonType ?? "=";
            switch (comparisonType)
            {
                case "=":
                    return Equals;
                case "!=":
                    return NotEquals;
                case "<":
                    return SmallerThan;
                case "<=":
                    return SmallerThanOrEquals;
                case ">":
                    return GreaterThan;
                case ">=":
                    return GreaterThanOrEquals;
                default:
                    throw new FormatException("comparisonType: " + comparisonType + " was not in a parseable format");
            }
        }


        /// <summary>
        /// A null operator means "=", which returns Define and replaces the value: Define(7, 3)
        /// gives 3. With "-", (10, 4) gives 6. Unknown strings throw FormatException.
        /// </summary>
        public static Func<int, int, int> ParseManipulation(string manipulationType)
        {
            manipulationType = manipulationType ?? "=";
            switch (manipulationType)
            {
                case "=":
                    return Define;
                case "+":
                    return Addition;
                case "-":
                    return Subtraction;
                case "*":
                    return Multiplication;
                case "/":
                    return Division;
                case "%":
                    return Modulo;
                default:
                    throw new FormatException("manipulationType: " + manipulationType + " was not in a parseable format");
            }
        }

        public static bool Equals(int lhs, int rhs)
        {
            return lhs == rhs;
        }

        public static bool NotEquals(int lhs, int rhs)
        {
            return lhs != rhs;
        }

        public static bool SmallerThan(int lhs, int rhs)
        {
            return lhs < rhs;
        }

        public static bool SmallerThanOrEquals(int lhs, int rhs)
        {
            return lhs <= rhs;
        }

        public static bool GreaterThan(int lhs, int rhs)
        {
            return lhs > rhs;
        }

        public static bool GreaterThanOrEquals(int lhs, int rhs)
        {
            return lhs >= rhs;
        }

        /// <summary>
        /// Ignores lhs, so "=" sets the value to rhs.
        /// </summary>
        public static int Define(int lhs, int rhs)
        {
            return rhs;
        }

        // ReSharper disable once InconsistentNaming
        public static int Addition(int lhs, int rhs)
        {
            return lhs + rhs;
        }

        // ReSharper disable once InconsistentNaming
        public static int Subtraction(int lhs, int rhs)
        {
            return lhs - rhs;
        }

        // ReSharper disable once InconsistentNaming
        public static int Multiplication(int lhs, int rhs)
        {
            return lhs * rhs;
        }

        // ReSharper disable once InconsistentNaming
        public static int Division(int lhs, int rhs)
        {
            // Integer division truncates toward zero, so -7 / 2 gives -3, and an rhs of 0 throws
            // DivideByZeroException, as Modulo does too.
            return lhs / rhs;
        }

        // ReSharper disable once InconsistentNaming
        public static int Modulo(int lhs, int rhs)
        {
            return lhs % rhs;
        }

        /// <summary>
        /// A null input gives null. The clone's three dictionaries are replaced by new ones whose
        /// keys pass through NumerateInteractableVariableKey, and the values are carried over.
        /// </summary>
        public static Definitions NumerateDefinitions(this Definitions define, string interactableId, int numericValue)
        {
            if (define == null) return null;

            var processed = define.Clone();

            processed.counterDefinition = processed.counterDefinition.ToDictionary(
                entry => NumerateInteractableVariableKey(entry.Key, interactableId, numericValue),
                entry => entry.Value);

            processed.flagDefinition = processed.flagDefinition.ToDictionary(
                entry => NumerateInteractableVariableKey(entry.Key, interactableId, numericValue),
                entry => entry.Value);

            processed.valueDefinition = processed.valueDefinition.ToDictionary(
                entry => NumerateInteractableVariableKey(entry.Key, interactableId, numericValue),
                entry => entry.Value);

            return processed;
        }

        /// <summary>
        /// Works like NumerateDefinitions, applied to the counter, flag and value requirements of a
        /// clone.
        /// </summary>
        public static Requirements NumerateRequirements(this Requirements require, string interactableId, int numericValue)
        {
            var processed = require.Clone();

            processed.counterRequirements = processed.counterRequirements.ToDictionary(
                entry => NumerateInteractableVariableKey(entry.Key, interactableId, numericValue),
                entry => entry.Value);

            processed.flagRequirements = processed.flagRequirements.ToDictionary(
                entry => NumerateInteractableVariableKey(entry.Key, interactableId, numericValue),
                entry => entry.Value);

            processed.valueRequirements = processed.valueRequirements.ToDictionary(
                entry => NumerateInteractableVariableKey(entry.Key, interactableId, numericValue),
                entry => entry.Value);

            return processed;
        }

        /// <summary>
        /// With interactableId "door" and 7, "ia/door/open" becomes "ia/door$007/open". "D3" pads
        /// to at least three digits, so 1234 stays "1234". A key for another id, or a key that does
        /// not match, compares an empty or different group value and is returned as it is.
        /// </summary>
        public static string NumerateInteractableVariableKey(string key, string interactableId, int numericValue)
        {
            var match = NumericInteractableVariableKeyPattern.Match(key);

            // The number goes right after the id segment only; the prefix and the last segment
            // stay as they are, even when they contain the id.
            return interactableId.Equals(match.Groups["interactableId"].Value)
                ? key.Insert(match.Groups["interactableId"].Index + match.Groups["interactableId"].Length,
                    $"${numericValue:D3}")
                : key;
        }
    }
}
