/*
 * A parameter described by ParameterInfo that receives either raw 16-bit words or an integer error
 * code.
 */
using TORVIFEN.Core.Models.Template;

namespace TORVIFEN.Core.Communication;

public interface ICommunicationParameter
{
    ParameterInfo Info { get; }

    void Update(ushort[] data);
    void UpdateError(int code);
}
