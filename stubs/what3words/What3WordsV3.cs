// Stand-in for the what3words .NET wrapper (see what3words.csproj): the online service is not reachable here,
// so every request answers IsSuccessful = false with an error; no address is ever made up.
using what3words.dotnet.wrapper.models;
using what3words.dotnet.wrapper.request;

namespace what3words.dotnet.wrapper
{
    /// <summary>The what3words API v3 client.</summary>
    public class What3WordsV3
    {
        public What3WordsV3(string apiKey)
        {
            ApiKey = apiKey;
        }

        public string ApiKey { get; }

        /// <summary>A request that turns a three-word address ("index.home.raft") into coordinates.</summary>
        public ConvertToCoordinatesRequest ConvertToCoordinates(string words)
        {
            return new ConvertToCoordinatesRequest(words);
        }
    }
}

namespace what3words.dotnet.wrapper.request
{
    using what3words.dotnet.wrapper.response;

    public class ConvertToCoordinatesRequest
    {
        internal ConvertToCoordinatesRequest(string words)
        {
            Words = words;
        }

        public string Words { get; }

        /// <summary>The service is not reachable here: the answer is unsuccessful and carries no data.</summary>
        public Task<APIResponse<Address>> RequestAsync()
        {
            return Task.FromResult(new APIResponse<Address>(new APIError("ServiceUnavailable", "The what3words service is not available.")));
        }
    }
}

namespace what3words.dotnet.wrapper.response
{
    public class APIResponse<T>
    {
        public APIResponse(T data)
        {
            Data = data;
        }

        public APIResponse(APIError error)
        {
            Error = error;
        }

        public T Data { get; }

        public APIError Error { get; }

        public bool IsSuccessful => Error == null;
    }

    public class APIError
    {
        public APIError(string code, string message)
        {
            Code = code;
            Message = message;
        }

        public string Code { get; }

        public string Message { get; }
    }
}

namespace what3words.dotnet.wrapper.models
{
    public class Coordinates
    {
        public double Lat { get; set; }

        public double Lng { get; set; }
    }

    public class Address
    {
        public string Words { get; set; }

        public string NearestPlace { get; set; }

        public string Map { get; set; }

        public Coordinates Coordinates { get; set; }
    }
}
