/*
 * Removes live entities of a chosen kind from the Manager's object list when processed, either
 * everywhere or only those whose AttackPath is one of the named splines. Process walks
 * Manager.Instance.ObjectList once and checks each entity against the kind filter. Sperm, HepB,
 * Clammy and Lice are the kinds tested, and All matches any of them. Other entity classes are
 * never removed. DoQuickRun performs the same purge.
 */
using IxvaZa.Entities;
using Microsoft.Xna.Framework;
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IxvaZa.Map;
using AGX;
using System.Collections.Generic;
using KiloWatt;
using System.Xml;
using IxvaZa;

using IxvaZa.Utility;
namespace Privates.AGXNodes
{
    public class PurgeNode : BaseNode
    {
        /// <summary>
        /// Null when built with the type-only constructor, which switches Process to purging
        /// regardless of spline.
        /// </summary>
        List<string> SplineNames;
        SpawnType Type;
        public PurgeNode(List<string> splineNames, SpawnType type)
        {
            SplineNames = splineNames;
            Type = type;
        }
        public PurgeNode(SpawnType type)
        {
            Type = type;
        }
        public override void LoadFromXml(XmlNode node)
        {
            base.LoadFromXml(node);
            foreach (XmlNode n in node)
            {
            }
        }
        public override string Xml
        {
            get
            {
                return base.Xml;
            }
        }
        public override void DoQuickRun()
        {
            Process();
        }
        public override AGX.NodeActionData Process()
        {
           
            // Set when an entity passed the spline test, so the unfiltered branch below skips it.
            bool purged;
            
            foreach (BaseEntity e in Manager.Instance.ObjectList)
            {
                purged = false;
                //purge entities assigned to a particular spline
                if (e is BaseGameEntity && (e as BaseGameEntity).AttackPath != null && SplineNames != null && SplineNames.Contains((e as BaseGameEntity).AttackPath.Name))
                {
                    purged = true;
                    //type for sanity
                    if (e is Sperm)
                    {
                            if (Type == SpawnType.Sperm || Type == SpawnType.All)
                            {
                              
                                // Type must name this class or be All; otherwise the entity stays
                                // even though purged is set.
                                Manager.Instance.Remove(e);
                            }
                    }
                    if (e is HepB)
                    {
                        if (Type == SpawnType.HepB || Type == SpawnType.All)
                        {
                           
                            Manager.Instance.Remove(e);
                        }
                    }
                    if (e is Clammy)
                    {
                        if (Type == SpawnType.Clammy || Type == SpawnType.All)
                        {
                         
                            Manager.Instance.Remove(e);
                        }
                    }
                    if (e is Lice)
                    {
                        if (Type == SpawnType.Lice || Type == SpawnType.All)
                        {
                            Manager.Instance.Remove(e);
                        }
                    }
                }
                // Reached for entities only when no spline list was given, since a non-null
                // SplineNames makes this false; then every entity of the matching kind is removed
                // whatever its path.
                if (!purged && SplineNames == null)
                {
                    if (e is Sperm)
                    {
                            if (Type == SpawnType.Sperm || Type == SpawnType.All)
                            {
                              
                                Manager.Instance.Remove(e);
                            }
                    }
                    if (e is Clammy)
                    {
                        if (Type == SpawnType.Clammy || Type == SpawnType.All)
                        {
                            
                            Manager.Instance.Remove(e);
                        }
                    }
                    if (e is HepB)
                    {
                        if (Type == SpawnType.HepB || Type == SpawnType.All)
                        {
                           
                            Manager.Instance.Remove(e);
                        }
                    }
                    if (e is Lice)
                    {
                        if (Type == SpawnType.Lice || Type == SpawnType.All)
                        {
                            
                            Manager.Instance.Remove(e);
                        }
                    }
                 }
                    
            }
            // Continue is returned even when nothing matched.
            return new NodeActionData(NodeAction.Continue);
        }
    }
}
