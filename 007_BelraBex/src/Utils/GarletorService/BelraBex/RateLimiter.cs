/*
 * Keeps a process-wide queue of call times to allow at most 99 calls per minute. WaitUntilLimit
 * blocks until the oldest entry is a minute old and then records the new call. CheckLimit only
 * reports whether the limit is reached right now.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraBex
{
	public static class RateLimiter
	{
		private static readonly TimeSpan mDuration = TimeSpan.FromMinutes(1);
		private static readonly int mQty = 99;
		private static readonly Queue<DateTime> mRateLimiter = new Queue<DateTime>();
		
		public static void WaitUntilLimit()
		{
			while (mRateLimiter.Count >= mQty)
			{
				DateTime oldest = mRateLimiter.Peek();
				TimeSpan span = oldest.Add(mDuration) - DateTime.UtcNow;
				double milliseconds = span.TotalMilliseconds;
				if (milliseconds > 0)
				{
					// A one-second margin is added, and Wait blocks the calling thread.
					Task.Delay(((int) milliseconds) + 1000).Wait();
				}

				// Dequeuing frees one slot, and the loop repeats while 99 or more entries remain.
				mRateLimiter.Dequeue();
			}

			mRateLimiter.Enqueue(DateTime.UtcNow);
		}

		public static bool CheckLimit()
		{
			if (mRateLimiter.Count >= mQty)
			{
				DateTime oldest = mRateLimiter.Peek();
				return oldest.Add(mDuration) > DateTime.UtcNow;
			}

			return false;
		}
	}
}
