using System;
using System.Collections.Generic;
using System.Text;

namespace CXCapture
{
	/// <summary>
	/// Holds options parsed by the last ParseOpts call; keys are exact, case-sensitive matches from
	/// the allowed list.
	/// </summary>
	public class cmdparse
	{
		private Dictionary<string, string> opts = new Dictionary<string, string>();
		public string InvalidOp = "";

    // Takes in the raw command line args and a list of valid ops to parse
    // into the option dictionary keyed by valid op
    public Boolean ParseOpts(List<String> op, params String[] validops)
    {
        Boolean found;
			opts.Clear();
			InvalidOp = "";

        foreach (var line in op)
        {
            //Parse the line
            var l = line.Trim();
            // On failure InvalidOp keeps the trimmed text of the rejected entry, but it is not
            // cleared on success, so it ends as the last entry read.
            InvalidOp = l;  //default invalid return value..

            var pos = l.IndexOf("=");
            String op1, op2;
            if (pos < 0) { op1 = l; op2 = ""; }
            else
            {
                // Returning early leaves opts holding whatever earlier entries added.
                if (pos == 0) return false;//cant have = at front of op
                op1 = l.Substring(0, pos).Trim();
					op2 = "";
					// "key=" gives an empty value, same as a bare "key". Only the first '='
					// splits, so "a=b=c" stores "b=c".
					if (pos + 1 < l.Length) op2 = l.Substring(pos + 1, l.Length - pos - 1).Trim();
            }

            found = false;
            foreach (var valid in validops)
            {
                if (op1 == valid)
					 {
						 //op = "" unless value supplied, and then its the value
						 opts[op1] = op2;
						 found = true;
						 break;
					 }
				 }
				 if (!found) return false;
			 }
			 //if we get to here everything passed validation
			 return true;
		 }

    public Boolean OptExists(string op)
    {
        return opts.ContainsKey(op);
    }

    public String GetOpt(string op, String defval)
    {

        if (opts.ContainsKey(op)) return opts[op];
        else return defval;
    }
    // E.g for a csv option - first@example.com, second@example.com
    // returns { first@example.com, second@example.com }
    public string[] GetOptArray(string op)
    {
        if (opts.ContainsKey(op))
        {
            var s = opts[op];
            // An empty value splits into one empty string, not an empty array.
            var a = s.Split(',');
            for (var i = 0; i < a.Length; i++)
            {
                a[i] = a[i].Trim();
            }
            return a;
        }
        else
            return new string[0];
    }

    public Double GetOptDouble(string op, Double defval)
    {
        if (opts.ContainsKey(op))
        {
            Double d;
            if (Double.TryParse(opts[op], out d))
            {
                return d;
            }
            else
                return defval;
        }
        else
            return defval;
    }

    public Boolean GetOptBool(string op, Boolean defval)
    {
        if (opts.ContainsKey(op))
        {
            Boolean b;
            // Boolean.TryParse accepts only "true"/"false" ignoring case, so a bare flag's empty
            // value returns defval.
            if (Boolean.TryParse(opts[op], out b))
            {
                return b;
            }
            else
                return defval;
        }
        else
            return defval;
    }

    public override String ToString()
    {
        var sb = new StringBuilder();
        foreach (var kv in opts)
        {
            sb.AppendFormat("{0} = {1}\n", kv.Key, kv.Value);
        }
        return sb.ToString();
    }
}
}
