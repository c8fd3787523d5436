/*
 * Holds shared static UI state: screen elements by list and by name, animations loaded from XML
 * files keyed by their path, and string and texture values looked up by name. Update first moves
 * newly loaded animations from ToAddAnimList into AnimList, then updates every element and every
 * animation; Draw renders elements in list order. Animation playback is tracked through each
 * UIAnim's NodeIndex and Playing, which StopAnim, LoadAndPlayAnim and IsPlaying read or set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Xml;
using System.IO;

namespace IxvaZa.UI
{
    public class ScreenUIManager
    {
        public static List<UIAnim> AnimList = new List<UIAnim>();
        public static Dictionary<String, UIAnim> AnimMap = new Dictionary<string, UIAnim>();
        public static List<ScreenElement> ElementList = new List<ScreenElement>();
        public static Dictionary<String, ScreenElement> ElementMap = new Dictionary<string, ScreenElement>();
        /// <summary>
        /// Loads go here rather than into AnimList, so a load made during the AnimList loop in
        /// Update would not change the list being enumerated; queued animations join on the next
        /// Update.
        /// </summary>
        public static List<UIAnim> ToAddAnimList = new List<UIAnim>();
        public static Dictionary<String, String> ValueMap = new Dictionary<string, string>();
        public static Dictionary<String, Texture2D> TextureMap = new Dictionary<string, Texture2D>();

        public static void Init()
        {
        }

        /// <summary>
        /// Returns null for an unset name rather than throwing.
        /// </summary>
        public static String GetValue(String Variable)
        {
            if (ValueMap.ContainsKey(Variable) == true)
            { return ValueMap[Variable]; }
            return null;
        }

        public static void SetVariable(String Variable, String Value)
        {
            ValueMap[Variable] = Value;
        }

        public static void SetTexture(String Variable, Texture2D Value)
        {
            TextureMap[Variable] = Value;
        }

        public static void Update(GameTime Time)
        {
            foreach (UIAnim Anim in ToAddAnimList)
            {
              AnimList.Add(Anim);
            }

            ToAddAnimList.Clear();
            foreach (ScreenElement Element in ElementList)
            {
                Element.Update(Time);
            }

            foreach (UIAnim Anim in AnimList)
            {
                Anim.Update(Time);
            }
        }

        /// <summary>
        /// Clears only elements; animations, values and textures stay loaded.
        /// </summary>
        public static void Purge()
        {
            ElementList.Clear();
            ElementMap.Clear();
        }

        /// <summary>
        /// Every file under Path, in every subdirectory, is parsed as an animation; files in a
        /// folder are loaded before its subfolders.
        /// </summary>
        public static void LoadAllAnims(String Path)
        {
            String[] files = Directory.GetFiles(Path);
            foreach (String file in files)
            {
                LoadAnim(file);
            }
            String[] subdirectories = Directory.GetDirectories(Path);
            foreach (String subdirectory in subdirectories)
            {
                LoadAllAnims(subdirectory);
            }
        }

        public static void StopAnim(String Path)
        {
            if (ScreenUIManager.AnimMap.ContainsKey(Path) == true)
            {
                // A NodeIndex this large is past the end of any shorter NodeList, so IsPlaying
                // returns false even if Playing were set again.
                ScreenUIManager.AnimMap[Path].NodeIndex = 1000000;
                ScreenUIManager.AnimMap[Path].Playing = false;
            }
            
        }

        /// <summary>
        /// An already-loaded path is restarted from node 0 without reading the file again.
        /// </summary>
        public static void LoadAndPlayAnim(String Path)
        {
            if (ScreenUIManager.AnimMap.ContainsKey(Path) == true)
            {
                ScreenUIManager.AnimMap[Path].NodeIndex = 0;
                AnimMap[Path].Playing = true;
                return;
            }
            XmlDocument doc = new XmlDocument();
            using (System.IO.StreamReader sr = new StreamReader(Path))
            using (XmlReader reader = XmlReader.Create(sr.BaseStream))
            {
                doc.Load(reader);
            }
            // Skips the document's first node, such as an XML declaration, and treats each child
            // of the node after it as one animation.
            XmlNode uiNode = doc.FirstChild.NextSibling.FirstChild;
            while (uiNode != null)
            {
                UIAnim Node = new UIAnim();
                Node.Load(uiNode);
                ToAddAnimList.Add(Node);
                uiNode = uiNode.NextSibling;
                // AnimMap keeps only the last animation read from the file, though every one is
                // queued for AnimList; with two children, only the second can be stopped,
                // restarted or queried by path.
                ScreenUIManager.AnimMap[Path] = Node;
                Node.Playing = true;
            }            
        }

        /// <summary>
        /// Unlike LoadAndPlayAnim this does not set Playing on load and, for a loaded path, resets
        /// NodeIndex without changing Playing.
        /// </summary>
        public static void LoadAnim(String Path)
        {
            if (ScreenUIManager.AnimMap.ContainsKey(Path) == true)
            {
                ScreenUIManager.AnimMap[Path].NodeIndex = 0;
                return;
            }
            XmlDocument doc = new XmlDocument();
            using (System.IO.StreamReader sr = new StreamReader(Path))
            using (XmlReader reader = XmlReader.Create(sr.BaseStream))
            {
                doc.Load(reader);
            }
            XmlNode uiNode = doc.FirstChild.NextSibling.FirstChild;
            while (uiNode != null)
            {
                UIAnim Node = new UIAnim();
                Node.Load(uiNode);
                ToAddAnimList.Add(Node);
                uiNode = uiNode.NextSibling;
                ScreenUIManager.AnimMap[Path] = Node;
            }
        }

        public static void Purge(List<ScreenElement> ExceptList)
        {
            List<ScreenElement> RemoveList = new List<ScreenElement>();
            bool Match;
            foreach (ScreenElement Element in ElementList)
            {
                Match = false;
                foreach (ScreenElement ExceptElement in ExceptList)
                {
                    if (Element == ExceptElement)
                    {
                        Match = true;
                    }                
                }
                if (Match == false)
                {
                    RemoveList.Add(Element);
                }
            }
            
            // Removal happens after the scan because changing ElementList inside its own foreach
            // would throw.
            foreach (ScreenElement Element in RemoveList)
            {
                ScreenUIManager.ElementList.Remove(Element);
                ScreenUIManager.ElementMap.Remove(Element.Name);
            }
        }

        public static void AddElement(ScreenElement Element)
        {
            // A second element with the same Name replaces the first in the map, while the list
            // keeps both.
            ElementMap[Element.Name] = Element;
            ElementList.Add(Element);
        }

        public static bool IsPlaying(String Path)
        {
            if (ScreenUIManager.AnimMap.ContainsKey(Path) == false)
            { return false; }
            // Counts as not playing once NodeIndex is at or past the end of NodeList, whatever
            // Playing says.
            if (ScreenUIManager.AnimMap[Path].NodeIndex >= ScreenUIManager.AnimMap[Path].NodeList.Count)
            {return false;}
            if (ScreenUIManager.AnimMap[Path].Playing == false)
            { return false; }
            return true;
        }

        public static void Draw(SpriteBatch Batch)
        {
            foreach (ScreenElement Element in ElementList)
            {
                Element.Draw(Batch);
            }
        }
    }
}
