/*
 * Defines a DetourBase subclass with an empty Action method.
 */
using System;
using Detour;

namespace Detour.Tutorial
{
    public class AICommand : DetourBase
    {
        public void Action() { }
    }
}
