/*
 * Declares an attribute class whose constructor takes one string argument.
 */
using System;

namespace DALRIVIO.Bralalor;

class AssemblyInfoAttribute(string str) : Attribute { }
