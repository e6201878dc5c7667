namespace eswrapper.xmlparser
{
    /// <summary>
    /// What a parser's GetProperties made of its node: OK (also named success), or NoNode when the
    /// node it reads is missing.
    /// </summary>
    enum ParserError
    {
        OK,
        success = OK,
        NoNode
    }
}
