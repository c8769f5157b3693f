namespace Jalmenex.Base;

/// <summary>
/// Result of an operation: the data, or the error that stopped it with its message.
/// </summary>
public class Result<T, E>
{
    public bool IsError { get; }
    public E Error { get; }
    public string Message { get; }
    public T Data { get; }

    public Result(T data)
    {
        Data = data;
    }

    public Result(bool isError, E error, string message, T data)
    {
        IsError = isError;
        Error = error;
        Message = message;
        Data = data;
    }
}

/// <summary>
/// Result whose error is a text.
/// </summary>
public class Result<T> : Result<T, string>
{
    public Result(T data) : base(data)
    {
    }

    public Result(bool isError, string error, string message, T data) : base(isError, error, message, data)
    {
    }
}
