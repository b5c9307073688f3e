/*
 * Windows (0) is the default, then MacOs (1) and Linux (2).
 */
namespace DorsaTia.Core.Teilen;

public enum MailPlattform
{
    Windows,
    MacOs,
    Linux
}
