/*
 * Groups an async sequence into arrays of chunkSize items, reusing one buffer. Five items with
 * chunkSize 2 yield [a,b], [c,d], [e], and an empty source yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Lordatec.CloudDrive.Common
{
    public static class AsyncEnumerableExtensions
    {
        public static async IAsyncEnumerable<T[]> ChunkAsync<T>(
            this IAsyncEnumerable<T> src,
            int chunkSize,
            [EnumeratorCancellation] CancellationToken ct = default)
        {
            var buf = new T[chunkSize];
            int i = 0;

            await foreach (var item in src.WithCancellation(ct))
            {
                buf[i++] = item;
                if (i == buf.Length)
                {
                    // The copy is required because buf is overwritten by the next chunk, and a
                    // held array would otherwise change.
                    yield return (T[])buf.Clone();
                    i = 0;
                }
            }

            if (i > 0)
            {
                yield return buf[..i];
            }
        }
    }
}
