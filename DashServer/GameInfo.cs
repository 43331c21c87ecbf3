/*
 * Describes one supported game: display name, process names and reader type.
 */
using Shared;
using System;

namespace DashServer
{
    public class GameInfo
    {
        public string GameName;
        public string[] ProcessNames;
        public Type Reader;
        public bool bPurchased;
    }
}
