/*
 * Declares an attribute whose constructor takes a string and discards it without storing anything.
 */
using System;

namespace A
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {

        }
    }
}
