using System;

namespace MyBlocks.Utils
{
    public static class DateTimeExtensions
    {
        public static long ToMilliseconds(this DateTime dateTime) => throw new NotImplementedException();
    }
}
