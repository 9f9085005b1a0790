/*
 * Keeps one PDF signature's settings in a string-keyed dictionary behind typed setters and
 * getters, with the file bytes, maximum signature count and font size in plain fields. SetParam
 * and the typed setters both go through Set, so they share its filtering and the same keys: an
 * IParamID whose GetID gives "Reason" reads what SetReason stored.
 */
using System.Collections.Generic;

namespace ValroTo.Utils
{
  /// <summary>
  /// The file and layout of one local PDF signature. URX/URY hold the box's position and LLX/LLY its
  /// width and height. A value set with overrideExistingValue false keeps the value already there; a
  /// null or negative value counts as none.
  /// </summary>
  public class PDFSignatureParams : ISigParams
  {
    /// <summary>
    /// Values are boxed; a typed getter casts, so a value of another type stored through SetParam
    /// under the same key throws InvalidCastException there.
    /// </summary>
    private readonly Dictionary<string, object> mParams = new Dictionary<string, object>();
    private byte[] mFileBuffer;
    private int mMaxSigCount;
    private int mFontSize = 10;

    public void SetParam(IParamID id, IParamValue value, bool overrideExistingValue = true)
    {
      Set(id.GetID(), value.GetValue(), overrideExistingValue);
    }

    public object GetParam(IParamID id)
    {
      return Get(id.GetID());
    }

    public void DeleteParam(IParamID id)
    {
      // DeleteParam and IsExist skip Set's rules; removing a missing key does nothing.
      mParams.Remove(id.GetID());
    }

    public bool IsExist(IParamID id)
    {
      return mParams.ContainsKey(id.GetID());
    }

    private void Set(string id, object value, bool overrideExistingValue)
    {
      // Only int negatives are dropped: SetURX(-1, true) leaves URX as it was, while zero is kept
      // and a negative of another numeric type passes.
      if (value == null || (value is int && (int)value < 0))
        return;
      // With override false the first value wins: SetReason("a", false) then SetReason("b", false)
      // keeps "a"; SetReason("b", true) replaces it.
      if (overrideExistingValue || !mParams.ContainsKey(id))
        mParams[id] = value;
    }

    private object Get(string id)
    {
      object value;
      // A missing key gives null, which the getters turn into 0, false or null.
      return mParams.TryGetValue(id, out value) ? value : null;
    }

    public void SetFileBuffer(byte[] buffer) { mFileBuffer = buffer; }
    public byte[] GetFileBuffer() { return mFileBuffer; }

    public void SetURX(int value, bool overrideExistingValue) { Set("URX", value, overrideExistingValue); }
    public void SetURY(int value, bool overrideExistingValue) { Set("URY", value, overrideExistingValue); }
    public void SetLLX(int value, bool overrideExistingValue) { Set("LLX", value, overrideExistingValue); }
    public void SetLLY(int value, bool overrideExistingValue) { Set("LLY", value, overrideExistingValue); }
    public int GetURX() { return (int)(Get("URX") ?? 0); }
    public int GetURY() { return (int)(Get("URY") ?? 0); }
    public int GetLLX() { return (int)(Get("LLX") ?? 0); }
    public int GetLLY() { return (int)(Get("LLY") ?? 0); }

    public void SetBase64Image(string value, bool overrideExistingValue) { Set("Base64Image", value, overrideExistingValue); }
    public void SetReason(string value, bool overrideExistingValue) { Set("Reason", value, overrideExistingValue); }
    public void SetContact(string value, bool overrideExistingValue) { Set("Contact", value, overrideExistingValue); }
    public void SetLocation(string value, bool overrideExistingValue) { Set("Location", value, overrideExistingValue); }
    public void SetSigPage(string value, bool overrideExistingValue) { Set("SigPage", value, overrideExistingValue); }
    public void SetFontID(string value, bool overrideExistingValue) { Set("FontID", value, overrideExistingValue); }
    public string GetBase64Image() { return (string)Get("Base64Image"); }
    public string GetReason() { return (string)Get("Reason"); }
    public string GetContact() { return (string)Get("Contact"); }
    public string GetLocation() { return (string)Get("Location"); }
    public string GetSigPage() { return (string)Get("SigPage"); }

    public void SetImageOnly(bool value, bool overrideExistingValue) { Set("ImageOnly", value, overrideExistingValue); }
    public bool ImageOnly() { return (bool)(Get("ImageOnly") ?? false); }

    /// <summary>
    /// Unfiltered, unlike Set: any count, negative too, is stored; the default is 0.
    /// </summary>
    public void SetMaxSigCount(int count) { mMaxSigCount = count; }
    public int GetMaxSigCount() { return mMaxSigCount; }

    /// <summary>
    /// Nothing sets the size of the signature's text font: it stays 10.
    /// </summary>
    public int GetFontSize() { return mFontSize; }
  }
}
