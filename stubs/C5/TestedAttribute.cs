// Plain stand-in for the C5 collection library's TestedAttribute: a marker with no behaviour.
using System;

namespace C5
{
    public class TestedAttribute : Attribute
    {
    }
}
