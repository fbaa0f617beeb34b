/*
 * Language choices: English is 0, so it is default(Language), and Russian is 1.
 */
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Localization.Enums
{
    public enum Language
    {
        English,
        Russian,
    }
}
