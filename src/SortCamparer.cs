/*
 * An ordinal string comparer whose direction comes from PaySortEnum, followed by plain classes for
 * a message carrying merchant data, a response code and a signature.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

public class SortCamparer : IComparer<string>
{
    PaySortEnum pse { get; set; }

    public SortCamparer(PaySortEnum p)
    {
        this.pse = p;
    }
    /// <summary>
    /// Asc keeps ordinal order and any other value reverses it: "a" vs "b" gives -1 for Asc and 1
    /// otherwise. Ordinal means "B" sorts before "a", and equal strings return 0.
    /// </summary>
    public int Compare(string obj1, string obj2)
    {
        if (pse == PaySortEnum.Asc)
        {
            if (string.Compare(obj1, obj2, StringComparison.Ordinal) > 0)
                return 1;
            if (string.Compare(obj1, obj2, StringComparison.Ordinal) < 0)
                return -1;
        }
        else
        {
            if (string.Compare(obj1, obj2, StringComparison.Ordinal) > 0)
                return -1;
            if (string.Compare(obj1, obj2, StringComparison.Ordinal) < 0)
                return 1;
        }
        return 0;
    }
}
public class Merchant
{
    public string ECMerchantType { get; set; }
    public string MerchantID { get; set; }
}

public class TrxResponse
{
    public string ReturnCode { get; set; }
    public string ErrorMessage { get; set; }
}

public class Message
{
    public string Version { get; set; }
    public string Format { get; set; }
    public Merchant Merchant { get; set; }
    public TrxResponse TrxResponse { get; set; }
}
public class MSG
{
    public Message Message { get; set; }
    public string Signature { get; set; }
}
public class TrusRoot
{
    public MSG MSG { get; set; }
}
