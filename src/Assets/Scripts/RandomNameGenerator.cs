/*
 * Builds localized random names from a format template with {[ADJECTIVE]}, {[NOUN]} and {[NAME]}
 * placeholders, filling each with a random gender-specific term. The index range for each term
 * comes from a count in ConfigManager. Signature-move names are picked the same way.
 */
using I2.Loc;
using UnityEngine;

public class RandomNameGenerator : Singleton<RandomNameGenerator>
{
    private const string FORMAT_TERM_PREFIX = "Config/RandomNames/Format/";
    private const string BOT_FORMAT_TERM_PREFIX = "Config/RandomBotNames/Format/";
    /// <summary>
    /// Filled as category, gender and index, for example "Config/RandomNames/noun/male/3".
    /// </summary>
    private const string NAME_TERM = "Config/RandomNames/{0}/{1}/{2}";
    private const string SIG_MOVE_TERM = "Config/RandomSigMoves/{0}";

    private const string MALE = "male";
    private const string FEMALE = "female";
    private const string ADJECTIVE_CATEGORY = "adjective";
    private const string NOUN_CATEGORY = "noun";
    private const string NAME_CATEGORY = "name";
    private const string ADJECTIVE_REPLACE_TARGET = "{[ADJECTIVE]}";
    private const string NOUN_REPLACE_TARGET = "{[NOUN]}";
    private const string NAME_REPLACE_TARGET = "{[NAME]}";

    public string GetRandomName(bool male, bool bot = false, bool applyRandomFormat = false)
    {
        // Initialize the name format
        int numFormats = bot ? IdleEngine.Modules.ConfigManager.instance.RandomBotNameFormatCount : IdleEngine.Modules.ConfigManager.instance.RandomNameFormatCount;
        // Integer Random.Range excludes the upper bound, so indices run from 0 to count-1; a count
        // of 3 yields format 0, 1 or 2.
        string formatTerm = (bot ? BOT_FORMAT_TERM_PREFIX : FORMAT_TERM_PREFIX) + Random.Range(0, numFormats);
        string nameFormat = LocalizationManager.GetTermTranslation(formatTerm);

        // Determine gender of name
        string gender = male ? MALE : FEMALE;

        // Retrieve a random adjective
        int numAdjectives = IdleEngine.Modules.ConfigManager.instance.RandomNameAdjectiveCount;
        string adjTerm = string.Format(NAME_TERM, ADJECTIVE_CATEGORY, gender, Random.Range(0, numAdjectives));
        string adjSource = LocalizationManager.GetTermTranslation(adjTerm);
        // All three lookups run even if the template lacks a placeholder, and Replace then leaves
        // the template as it was.
        nameFormat = nameFormat.Replace(ADJECTIVE_REPLACE_TARGET, adjSource);

        // Retrieve a random noun
        int numNouns = IdleEngine.Modules.ConfigManager.instance.RandomNameNounCount;
        string nounTerm = string.Format(NAME_TERM, NOUN_CATEGORY, gender, Random.Range(0, numNouns));
        string nounSource = LocalizationManager.GetTermTranslation(nounTerm);
        nameFormat = nameFormat.Replace(NOUN_REPLACE_TARGET, nounSource);

        // Retrieve a random name
        int numNames = IdleEngine.Modules.ConfigManager.instance.RandomNameNameCount;
        string nameTerm = string.Format(NAME_TERM, NAME_CATEGORY, gender, Random.Range(0, numNames));
        string nameSource = LocalizationManager.GetTermTranslation(nameTerm);
        nameFormat = nameFormat.Replace(NAME_REPLACE_TARGET, nameSource);

        if (applyRandomFormat)
        {
            // One draw splits four ways: below 0.25 upper case, below 0.5 lower case, below 0.75
            // spaces removed, otherwise unchanged.
            float randomVal = Random.value;
            if (randomVal < 0.25f)
            {
                nameFormat = nameFormat.ToUpper();
            }
            else if (randomVal < 0.5f)
            {
                nameFormat = nameFormat.ToLower();
            }
            else if (randomVal < 0.75f)
            {
                nameFormat = nameFormat.Replace(" ", string.Empty);
            }

            // A separate draw, so about 15% of names also get a number from 1 to 249 appended
            // after any casing change.
            if (Random.value < 0.15f)
            {
                nameFormat += Random.Range(1, 250).ToString();
            }
        }

        return nameFormat;
    }

    public string GetRandomSigMoveName()
    {
        int numSigMoves = IdleEngine.Modules.ConfigManager.instance.RandomSigMoveCount;
        // Same exclusive-range indexing as the names, for example "Config/RandomSigMoves/0".
        string sigMoveTerm = string.Format(SIG_MOVE_TERM, Random.Range(0, numSigMoves));
        string sigMoveName = LocalizationManager.GetTermTranslation(sigMoveTerm);
        return sigMoveName;
    }
}
