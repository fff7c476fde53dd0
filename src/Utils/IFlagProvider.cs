/*
 * A lookup of strings keyed by culture name, plus the cultures it covers.
 */
using Solvolia.Utils;
using System.Collections.Generic;

namespace Solvolia.Utils;

public interface IFlagProvider
{
    string this[string sCulture] { get; }
    IEnumerable<string> Cultures { get; }
}
