/*
 * Produces serial strings: Generate takes the number from a subclass's GenerateUnderlyingSN and
 * passes it through BaseConverter.ToBase36. DateTimeSerialNumber supplies the local clock as the
 * 17 digits of the yyyyMMddHHmmssfff pattern, which fit in a ulong, so two calls within the same
 * millisecond get the same serial.
 */
using System;

namespace Belsarel.Utilities.SerialNumber
{
    public abstract class SerialNumberBase : ISerialNumber
    {
        BaseConverter _baseConverter;
        public abstract ulong GenerateUnderlyingSN();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string Generate()
        {
            return _baseConverter.ToBase36(GenerateUnderlyingSN());
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected SerialNumberBase()
        {
            _baseConverter = new BaseConverter();
        }
    }

    public class DateTimeSerialNumber : SerialNumberBase
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override ulong GenerateUnderlyingSN()
        {
            return ulong.Parse(DateTime.Now.ToString("yyyyMMddHHmmssfff"));
        }
    }
}
