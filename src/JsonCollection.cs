using System;

/// <summary>
/// One server address from Verify's settings file.
/// </summary>
[Serializable]
public class JsonCollection
{
    public string IPAdress;
    public int Port;
}
