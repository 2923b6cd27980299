/*
 * Attribute whose constructor takes a string and keeps nothing.
 */
using System;

namespace Zalvedor
{
    internal class AssemblyInfoAttribute : Attribute
    {

        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
