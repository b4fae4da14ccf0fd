/*
 * Extension helpers on char and int: a digit test, clamping into an inclusive range, and wrapping
 * a value around an inclusive range.
 */
using UnityEngine;

namespace Roguelike
{
	static class Extensions
	{
	    public static bool IsNumber(this char c)
	    {
	        return '0' <= c && c <= '9';
	    }

	    public static int Clamp(this int a, int min, int max)
	    {
	    	if(a<min)
	    		return min;
	    	if(a>max)
	    		return max;
	    	return a;
	    }

	    public static int ClampWrap(this int a, int min, int max)
	    {
	    	// Shifts by whole range widths: with min 0 and max 9 the width is 10, so -1 becomes 9
	    	// and 12 becomes 2.
	    	int amt = max-min+1;

	    	while(a<min)
	    	{
	    		a += amt;
	    	}
	    	while(a>max)
	    	{
	    		a -= amt;
	    	}

	    	return a;
	    }
	}
}
