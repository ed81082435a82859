/*
 * Exception that carries a BestHTTP request and its response as read-only fields for whoever
 * catches it.
 */
using System;
using BestHTTP;
using LitJson;
using Belririx.Api.Net;

namespace Api.Net
{
    public class HTTPException : System.Exception
    {
        public readonly HTTPRequest Request;
        public readonly HTTPResponse Response;

        public HTTPException(HTTPRequest req, HTTPResponse resp)
        {
            this.Request = req;
            this.Response = resp;
        }
    }
}
