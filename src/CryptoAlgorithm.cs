/// <summary>
/// Wraps an integer code and exposes two shared preset instances; Equals(CryptoAlgorithm) compares
/// the codes, not the references.
/// </summary>
public class CryptoAlgorithm
{
    public static CryptoAlgorithm TripleDes = new CryptoAlgorithm(1);
    public static CryptoAlgorithm internalXOR = new CryptoAlgorithm(2);
    public int num;
    public CryptoAlgorithm(int value)
    {
        num = value;
    }

    public bool Equals(CryptoAlgorithm crypto)
    {
        return (crypto.num == (this.num));
    }

}
