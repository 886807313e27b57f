/*
 * Extends the HTML template parser for ASP.NET markup. The lexer treats "<%" as opening a block
 * and "%>" as closing it: a "<%@" directive goes to CheckTemplate, and any other block enters a
 * code state that skips ahead to the next "%>". Script elements marked runat server are parsed by
 * the C# or VB sub-parser chosen by the template language, and those sub-parsers hand control back
 * to this lexer at "</script>".
 */
using System;
using System.Linq;
using Veldevik.Common;
using Veldevik.Syntax;

namespace Veldevik.Syntax.Parsers.Advanced
{
    /// <summary>
    /// Defines ASP parser based on template one
    /// </summary>
    public class ASPNETParser : HtmlTemplateParser
	{
        /// <summary>
        /// Lexer state of the code of a "&lt;%" block, which only "%&gt;" ends.
        /// </summary>
        private const int CodeState = 4;

        protected override void InitLexer()
        {
            base.InitLexer();
            // '%' handlers are registered for the tag and tag-attribute states after the base
            // registrations.
            RegisterLexerProc((int)HtmlLexerState.Tag, new char[] { '%' }, lexTagProc);
            RegisterLexerProc((int)HtmlLexerState.TagAttrs, new char[] { '%' }, lexTagProc);
            // In the code state, LexCode consumes the text and '%' goes to the tag handler, which
            // can recognize the closing "%>".
            RegisterLexerProc(CodeState, LexCode);
            RegisterLexerProc(CodeState, '%', lexTagProc);
        }

        /// <summary>
        /// Lexes the code of a "&lt;%" block up to its "%&gt;", so a '&gt;' in it does not end the block.
        /// </summary>
        protected virtual int LexCode()
        {
            // When no "%>" follows, the rest of the source becomes one Symbol token.
            int end = source.IndexOf("%>", currentPos, StringComparison.Ordinal);
            currentPos = end < 0 ? source.Length : end;
            return (int)HtmlLexerToken.Symbol;
        }

        protected override int LexTag()
        {
            int result = -1;
            char c = source[currentPos];
            int srcLength = source.Length;

            // "%>" is consumed as a close tag and returns the lexer to the default state.
            if (c == '%' && currentPos < srcLength - 1 && source[currentPos + 1] == '>')
            {
                // '%>'
                currentPos += 2;
                result = (int)XmlParserToken.CloseTag;

                State = LS_DEFAULT;
            }

            if (result == -1)
            	result = base.LexTag();
            	
            switch(result)
            {
            case (int)XmlParserToken.CloseTag:
				// After any close tag, template language detection runs again when the source
				// contains a server script tag.
				if (source.Contains("<script runat=\"server\">"))
					DefineTemplateLanguage();
            	break;
            	
            case (int)XmlParserToken.OpenTag:
            	{
	            	int pos = currentPos;
	            	
	            	// An open tag followed by '%' starts an ASP block: text that starts with '@'
	            	// after trimming is a directive handled by CheckTemplate, and anything else
	            	// switches to CodeState; in both cases the '%' is consumed. A '%' at the very
	            	// end of the source gives ASPCloseTag.
	            	if (source.Length > pos && source[pos] == '%')
	            	{
	            		if (source.Length > pos + 1)
	                    {
	            			var value = source.Substring(pos + 1).Trim();
	                        if (value.StartsWith("@"))
	                            CheckTemplate();
	                        else
	                            State = CodeState;
	                        currentPos++;
	                        result = (int)XmlParserToken.OpenTag;
	                    }
	                    else
	                    {
	                        currentPos++;
	                        State = CodeState;
	                        result = (int)XmlParserToken.ASPCloseTag;
	                    }
	            	}
	            }
            	break;
            }
            	
            return result;
        }

        /// <summary>
        /// True only for a current element named "script", in any case, whose first runat value
        /// equals "server" with its quotes, ignoring case.
        /// </summary>
        protected virtual bool IsTemplate()
        {
            bool isTempl = false;
            if (SyntaxTree.Current.NodeType == (int)XmlNodeType.Element &&
                string.Compare(SyntaxTree.Current.Name, "script", true) == 0)
            {
            	var list = SyntaxTree.Current.FindNode((int)XmlNodeType.Attribute);
            	if (list is not null && list.HasChildren)
            	{
            		foreach (var node in list.ChildList)
            		{
	            		if (node.NodeType == (int)XmlNodeType.Value &&
			                string.Compare(node.Name, "runat", true) == 0)
			            {
			                var value = node.FindAttribute(XmlNodeType.Value.ToString());
			                if (value is not null)
			                    return string.Compare(value.Value.ToString(), "\"server\"", true) == 0;
			            }
            		}
            	}
            }

            return isTempl;
        }

        protected override bool ParseBody()
        {
            bool rslt = true;

            if (IsTemplate())
            {
                // VB blocks receive VbOffset and CsOffset, and C# blocks receive CsOffset and
                // int.MaxValue; any other language falls back to the base body parse.
                switch (template)
                {
                case TemplateLanguage.Vb:
                    rslt = ParseTemplateBody(vbParser, VbOffset, CsOffset, "VB");
                    break;
                case TemplateLanguage.Cs:
                	rslt = ParseTemplateBody(csParser, CsOffset, int.MaxValue, "CS");
                    break;
                default:
                    rslt = base.ParseBody();
                    break;
                }
            }
            else
                rslt = base.ParseBody();
            return rslt;
        }

        /// <summary>
        /// Supplies the ASPX sub-parsers, which end embedded code at "&lt;/script&gt;".
        /// </summary>
        protected override CsHtmlParser CreateCsParser()
        {
            return new CsASPXParser(this);
        }

        protected override VbHtmlParser CreateVbParser()
        {
            return new VbASPXParser(this);
        }

        protected class CsASPXParser : CsHtmlParser
        {
            public CsASPXParser(HtmlTemplateParser owner) : base(owner)
            {
            }

            protected override int LexHtmlComment()
            {
            	char c = source[currentPos];
            	
            	// Any "</" is returned as text; when it starts "</script>", both this lexer and
            	// its owner return to the default state, which ends the embedded code.
            	if (c == '<' && currentPos < source.Length - 1 && source[currentPos + 1] == '/')
            	{
            		// end of script
            		var s = source.Substring(currentPos);
            		if(s.StartsWith("</script>"))
            		{
	            		State = LS_DEFAULT;
	                	owner.State = LS_DEFAULT;
            		}
            		return (int)XmlLexerToken.Text;
            	}
            	
            	return base.LexHtmlComment();
            }
        }

        protected class VbASPXParser : VbHtmlParser
        {
            public VbASPXParser(HtmlTemplateParser owner) : base(owner)
            {
            }

            protected override int LexHtmlComment()
            {
            	char c = source[currentPos];
            	
            	// Same handling as the C# sub-parser: "</script>" returns both lexers to the
            	// default state.
            	if (c == '<' && currentPos < source.Length - 1 && source[currentPos + 1] == '/')
            	{
            		// end of script
            		var s = source.Substring(currentPos);
            		if(s.StartsWith("</script>"))
            		{
	            		State = LS_DEFAULT;
	                	owner.State = LS_DEFAULT;
            		}
            		return (int)XmlLexerToken.Text;
            	}
            	
            	return base.LexHtmlComment();
            }
        }
	}
}
