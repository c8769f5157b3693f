/*
 * Names the numeric value formats: unsigned and signed integers and floating point.
 */
using System;

namespace Registrator.Core.Common;

public enum DataType
{
    Uint8,
    Uint16,
    Uint32,
    Int16,
    Int32,
    Float32,
    Double64
}
