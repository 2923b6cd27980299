using System;

namespace A;

class AssemblyInfoAttribute(string str) : Attribute { }
