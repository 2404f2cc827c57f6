/*
 * Read-only view of a backend reply. Because T is declared out, any reference-typed reply can be
 * read as IResponse<object>.
 */
namespace HybridClass.Models.Interfaces;

/// <summary>后台接口的返回结果</summary>
public interface IResponse<out T>
{
    bool Success { get; }

    int ErrorCode { get; }

    string Message { get; }

    T? Data { get; }
}

public interface IResponse : IResponse<object>
{
}
