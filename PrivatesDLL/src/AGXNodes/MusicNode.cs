/*
 * Switches the background music. The constructor maps the Musics value to its track name. Process
 * passes that name and Seconds to the AI director on the node's first run only, and DoQuickRun
 * passes 0 in place of Seconds.
 */
using System;

namespace Privates.AGXNodes
{
    public class MusicNode : AGX.BaseNode
    {
        Musics musicType;
        public string Name;
        float Seconds;

        public override void DoQuickRun()
        {
            AIDirector.Instance.SetMusic(musicType, Name, 0);
        }
        public MusicNode(Musics MusicType, float Seconds)
        {
            musicType = MusicType;

            Name = "";
            // Musics values outside this switch keep an empty Name.
            switch (MusicType)
            {
                case Musics.None: Name = "None"; break;
                case Musics.Normal: Name = "Standard"; break;
                case Musics.Action: Name = "Action"; break;
                case Musics.Suspense: Name = "Suspense"; break;
                case Musics.Action2: Name = "Action2"; break;
                case Musics.Horror: Name = "Horror"; break;
                case Musics.Trippy: Name = "Trippy"; break;
            }

            this.Seconds = Seconds;
        }

        public override AGX.NodeActionData Process()
        {
            if (!Processed)
            {
                AIDirector.Instance.SetMusic(musicType, Name, Seconds);
            }

            return new AGX.NodeActionData(AGX.NodeAction.Next);
        }
    }
}
