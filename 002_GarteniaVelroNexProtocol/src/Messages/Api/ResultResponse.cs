/*
 * Base for replies that carry an outcome and a list of texts. Each fluent method returns the same
 * instance so calls can chain. WithMessage appends by building a new array, so two calls give two
 * entries in call order.
 */
namespace Gartenia.VelroNex.Protocol.Messages.Api;

public abstract class ResultResponse : Message
{
    public string[] Messages { get; set; } = [];
    
    public RequestResultType ResultType { get; set; }
    
    public virtual ResultResponse AsSuccess()
    {
        this.ResultType = RequestResultType.Success;
        return this;
    }
    
    public virtual ResultResponse AsFailure()
    {
        this.ResultType = RequestResultType.Failure;
        return this;
    }

    public virtual ResultResponse WithMessage(string message)
    {
        this.Messages = [.. this.Messages, message];
        return this;
    }
}

public enum RequestResultType
{
    Success,
    Failure,
    NotReady
}
