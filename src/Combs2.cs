/*
 * Enumerates k-element combinations of 1..n by recursive backtracking over a static scratch list;
 * makeCombi returns a new list holding a copy of each combination.
 */
using System.Collections.Generic;
using System.Linq;

class Combs2
{
    static List<List<int>> ans = new List<List<int>>();
    static List<int> tmp = new List<int>();

    static public void makeCombiUtil(int n, int left, int k)
    {
        // Pushing this vector to a vector of vector
        if (k == 0)
        {
            ans.Add(new List<int>(tmp));
            return;
        }

        // i iterates from left to n. First time left will be 1
        for (int i = left; i <= n; ++i)
        {
            tmp.Add(i);
            // The lower bound i + 1 keeps picks increasing without repeats: for n=3, k=2, tmp
            // holds 1,2 then 1,3 then 2,3 when k reaches 0.
            makeCombiUtil(n, i + 1, k - 1);

            // Backtracking. Popping this
            tmp.RemoveAt(tmp.Count - 1);
        }
    }

    static public List<List<int>> makeCombi(int n, int k)
    {
		ans = new List<List<int>>();
		makeCombiUtil(n, 1, k);
		return ans;
    }
}
