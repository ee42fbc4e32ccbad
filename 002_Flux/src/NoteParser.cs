/*
 * Turns a note's marked-up text into a flat list of sections: text blocks, dividers, and image
 * lists that hold image entries with optional width and height. ParseNote walks the string as a
 * small state machine, jumping from one '<' to the next and acting only on the tags the current
 * state accepts; text outside those tags is skipped. A tag the current state does not accept, or
 * running out of '<', ends the scan, and any sections still open at that point are dropped. If
 * nothing was produced, the whole input becomes one text section.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NoteParser {

    /// <summary>
    /// Current scanner state; reset to Normal at the start of every ParseNote call.
    /// </summary>
    private ParseState parseState;

    public enum SectionType
    {
        Text,
        ImageList,
        Image,
        Divider
    }

    /// <summary>
    /// Normal is between sections, Text and ImageList are inside those blocks, Image is inside one
    /// image entry, and ImageWidth and ImageHeight are inside their tags within an image.
    /// </summary>
    private enum ParseState
    {
        Normal,
        Text,
        ImageList,
        Image,
        ImageWidth,
        ImageHeight
    }

    /// <summary>
    /// innerText holds a Text section's text or an Image's name; innerSections is filled only for
    /// an ImageList, and width and height are set only for an Image, with -1 when not given.
    /// </summary>
    public struct SectionNode
    {
        public SectionType sectionType;
        public string innerText;
        public int imageWidth;
        public int imageHeight;

        public List<SectionNode> innerSections;
    }

    public struct RootNode
    {
        public List<SectionNode> innerSections; 
    }

    /// <summary>
    /// Tags are matched exactly and case-sensitively by StringEquals.
    /// </summary>
    public const string TextNode = "<text>";
    public const string TextEndNode = "</text>";

    public const string ImageListNode = "<imagelist>";
    public const string ImageListEndNode = "</imagelist>";

    public const string ImageNode = "<image>";
    public const string ImageEndNode = "</image>";

    public const string ImageWidthNode = "<imagewidth>";
    public const string ImageWidthEndNode = "</imagewidth>";

    public const string ImageHeightNode = "<imageheight>";
    public const string ImageHeightEndNode = "</imageheight>";

    public const string DividerNode = "<divider>";

    public const string NoteNode = "<note>";
    public const string NoteEndNode = "</note>";

    public RootNode ParseNote(string text)
    {
        RootNode root = new RootNode();
        SectionNode currentSection = new SectionNode();
        SectionNode currentImageSection = new SectionNode();

        parseState = ParseState.Normal;
        int index = 0;
        int text_start = 0;

        // A leading asterisk is skipped and belongs to no section, though the fallback at the end
        // still uses the full text.
        if(text.Length > 0 && text[0] == '*')
        {
            index = 1;
        }

        while(index < text.Length)
        {
            if(parseState == ParseState.Normal)
            {
                int new_index = text.IndexOf( '<', index );
                if(new_index >= 0)
                {
                    if(StringEquals(text, TextNode, new_index))
                    {
                        parseState = ParseState.Text;
                        index = new_index + TextNode.Length;
                        // Text content starts right after the opening tag, and text_start stays
                        // fixed while inner tags are stepped over.
                        text_start = index;
                        //skip rest of loop and continue for white space
                    }
                    else if(StringEquals(text, ImageListNode, new_index))
                    {
                        currentImageSection = new SectionNode();
                        currentImageSection.sectionType = SectionType.ImageList;
                        currentImageSection.innerSections = new List<SectionNode>();
                        parseState = ParseState.ImageList;
                        index = new_index + ImageListNode.Length;
                    }
                    else if(StringEquals(text, DividerNode, new_index))
                    {
                        currentSection = new SectionNode();
                        currentSection.sectionType = SectionType.Divider;
                        if(root.innerSections == null)
                        {
                            root.innerSections = new List<SectionNode>();
                        }
                        root.innerSections.Add(currentSection);
                        index = new_index + DividerNode.Length;
                        // A divider has no end tag, so it is stored at once and the loop carries
                        // on in Normal.
                        continue;
                    }
                }

                //this if is after all new case checks
                if(new_index < 0 || parseState == ParseState.Normal)
                {
                    // Still being in Normal here means the tag was none of the three, so the scan
                    // ends.
                    break;
                }
            }
            else if(parseState == ParseState.Text)
            {
                int new_index = text.IndexOf('<', index);
                if(new_index >= 0)
                {
                    if(StringEquals(text, TextEndNode, new_index))
                    {
                        string textString = text.Substring(text_start, new_index - text_start);

                        currentSection = new SectionNode();
                        currentSection.sectionType = SectionType.Text;
                        // Markers followed by two spaces are replaced first, then one space, then
                        // none, so up to two spaces after a <newline> marker are dropped:
                        // a<newline> b becomes a, a line break, then b.
                        currentSection.innerText = textString.Replace("<newline>  ", "\n").Replace("<newline> ", "\n").Replace("<newline>", "\n");
                        if(root.innerSections == null)
                        {
                            root.innerSections = new List<SectionNode>();
                        }
                        root.innerSections.Add(currentSection);

                        parseState = ParseState.Normal;
                        index = new_index + TextEndNode.Length;
                    }
                    else
                    {
                        // Any other tag inside a text block, such as <newline>, is stepped over
                        // and stays in the text.
                        index = new_index + 1;
                    }
                }
                
                //this if is after all new case checks
                if(new_index < 0)
                {
                    break;
                }
            }
            else if(parseState == ParseState.ImageList)
            {
                int new_index = text.IndexOf('<', index);
                if(new_index >= 0)
                {
                    if(StringEquals(text, ImageListEndNode, new_index))
                    {
                        if(root.innerSections == null)
                        {
                            root.innerSections = new List<SectionNode>();
                        }
                        // The image list is added only at its closing tag; its image entries were
                        // already placed in its innerSections list.
                        root.innerSections.Add(currentImageSection);

                        parseState = ParseState.Normal;
                        index = new_index + ImageListEndNode.Length;
                    }
                    else if(StringEquals(text, ImageNode, new_index))
                    {
                        currentSection = new SectionNode();
                        currentSection.sectionType = SectionType.Image;
                        // -1 marks a dimension that was not given.
                        currentSection.imageHeight = currentSection.imageWidth = -1;
                        parseState = ParseState.Image;
                        index = new_index + ImageNode.Length;
                    }
                }

                //this if is after all new case checks
                if(new_index < 0 || parseState == ParseState.ImageList)
                {
                    break;
                }
            }
            else if(parseState == ParseState.Image)
            {
                int new_index = text.IndexOf('<', index);
                if(new_index >= 0)
                {
                    if(StringEquals(text, ImageEndNode, new_index))
                    {
                        // index points just past the last tag handled, so the name is the text
                        // between that tag and </image>;
                        // <image><imagewidth>64</imagewidth>pic</image> gives name pic and width
                        // 64, and the name is not trimmed.
                        string imageName = text.Substring(index, new_index - index);
                        currentSection.innerText = imageName;
                        // Adding the struct stores a copy, so reusing currentSection for the next
                        // image leaves this entry unchanged.
                        currentImageSection.innerSections.Add(currentSection);
                        parseState = ParseState.ImageList;
                        index = new_index + ImageEndNode.Length;
                    }
                    else if(StringEquals(text, ImageWidthNode, new_index))
                    {
                        parseState = ParseState.ImageWidth;
                        index = new_index + ImageWidthNode.Length;
                    }
                    else if(StringEquals(text, ImageHeightNode, new_index))
                    {
                        parseState = ParseState.ImageHeight;
                        index = new_index + ImageHeightNode.Length;
                    }
                }

                //this if is after all new case checks
                if(new_index < 0 || parseState == ParseState.Image)
                {
                    break;
                }
            }
            else if(parseState == ParseState.ImageWidth)
            {
                int new_index = text.IndexOf('<', index);
                if(new_index >= 0)
                {
                    if(StringEquals(text, ImageWidthEndNode, new_index))
                    {
                        string val = text.Substring(index, new_index - index).Trim();
                        // When parsing fails, int.TryParse leaves 0, so a bad width becomes 0
                        // rather than -1, and an error is logged with the tag position.
                        if(!int.TryParse(val, out currentSection.imageWidth))
                        {
                            Debug.LogError("Failed to parse image width "+ val +" at "+ new_index);
                        }
                            
                        parseState = ParseState.Image;
                        index = new_index + ImageWidthEndNode.Length;
                    }
                }

                //this if is after all new case checks
                if(new_index < 0 || parseState == ParseState.ImageWidth)
                {
                    break;
                }
            }
            else if(parseState == ParseState.ImageHeight)
            {
                int new_index = text.IndexOf('<', index);
                if(new_index >= 0)
                {
                    if( StringEquals(text, ImageHeightEndNode, new_index))
                    {
                        string val = text.Substring(index, new_index - index);
                        // Height follows the width rule: a value that does not parse is logged and
                        // becomes 0.
                        if(!int.TryParse(val, out currentSection.imageHeight))
                        {
                            Debug.LogError("Failed to parse image height "+ val +" at "+ new_index);
                        }
                            
                        parseState = ParseState.Image;
                        index = new_index + ImageHeightEndNode.Length;
                    }
                }

                //this if is after all new case checks
                if(new_index < 0 || parseState == ParseState.ImageHeight)
                {
                    break;
                }
            }
        }

        if(root.innerSections == null)
        {
            root.innerSections = new List<SectionNode>();
        }

        // With no recognised section, the whole original text, including tags and any leading
        // asterisk, is returned as one text section with newline markers converted, so
        // Hello<newline>World gives Hello, a line break, then World.
        if(root.innerSections.Count == 0)
        {
            SectionNode section = new SectionNode();
            section.sectionType = SectionType.Text;
            section.innerText = text.Replace("<newline>  ", "\n").Replace("<newline> ", "\n").Replace("<newline>", "\n");
            root.innerSections.Add(section);
        }

        return root;
    }

    /// <summary>
    /// Checks whether s occurs in text at startIndex, comparing character by character; a match
    /// that would run past the end of text returns false.
    /// </summary>
    private bool StringEquals(string text, string s, int startIndex)
    {
        for(int i = 0; i < s.Length; ++i)
        {
            if(startIndex + i >= text.Length || text[startIndex+i] != s[i])
            {
                return false;
            }
        }
        return true;
    }
}
