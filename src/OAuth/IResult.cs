namespace DorreTor.OAuth
{
    /// <summary>
    /// The answer of a share provider (QQResult, SinaResult) as ShareControl reads it.
    /// </summary>
    public interface IResult
    {
        bool isSucceeded();

        string message();

        bool isTokenExpire();
    }
}
