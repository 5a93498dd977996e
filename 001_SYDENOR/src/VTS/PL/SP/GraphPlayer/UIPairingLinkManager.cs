/*
 * Keeps the pairing links between two registered sides of snippets and lets the player draw one
 * link at a time. A drag runs StartLink, then DragLink while moving and the hover callbacks to
 * preview conflicts, then EndLink. EndLink keeps the link only if it joins a snippet on one side
 * to one on the other. Before adding it, EndLink destroys every existing link that touches either
 * end and then raises OnLinkAdded.
 */
using SYDENOR;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.GraphPlayer
{
    public class UIPairingLinkManager : MonoBehaviour
    {
        public event System.Action OnLinkAdded = () => { };
        private List<UIPairingSnippet> _from = new List<UIPairingSnippet>();
        private List<UIPairingSnippet> _to = new List<UIPairingSnippet>();
        public List<UIPairingLink> Links = new List<UIPairingLink>();

        public bool IsDrawing => _drawingLink != null;

        private UIPairingLink _drawingLink;
        [SerializeField]
        private Transform _linksContainer;

        public void RegisterFromSnippet(UIPairingSnippet snippet)
        {
            // Names follow registration order per side, so the third source snippet is named "FROM
            // 2".
            snippet.name = "FROM " + _from.Count;
            RegisterSnippet(snippet, _from);
        }

        public void RegisterToSnippet(UIPairingSnippet snippet)
        {
            snippet.name = "TO " + _to.Count;
            RegisterSnippet(snippet, _to);
        }

        private void RegisterSnippet(UIPairingSnippet snippet, List<UIPairingSnippet> list)
        {
            list.Add(snippet);
            snippet.Manager = this;
        }

        public void StartLink(UIPairingSnippet source)
        {
            _drawingLink = Prefabs.Instantiate<UIPairingLink>();
            _linksContainer.AddChildNormalized(_drawingLink);
            _drawingLink.SetSource(source);
            OnHoverSnippetEnter(source);
        }

        public void DragLink(Vector3 worldPos)
        {
            _drawingLink.UpdatePlacement(worldPos);
        }

        /// <summary>
        /// While drawing, this colors every link the pending link would replace: links on its
        /// source and, if the hovered snippet is a valid end, links on that snippet.
        /// </summary>
        public void OnHoverSnippetEnter(UIPairingSnippet target)
        {
            if (_drawingLink == null)
                return;

            foreach (var link in Links)
            {
                if (link.Contains(_drawingLink.Source) || (link.Contains(target) && CanDrawTo(target)))
                    link.SetColor(VTSStyles.WrongColor);
            }
        }

        public void OnHoverSnippetExit(UIPairingSnippet target)
        {
            if (_drawingLink == null)
                return;

            foreach (var link in Links)
            {
                // Links that still touch the pending link's source keep their warning color.
                if (link.Contains(target) && !link.Contains(_drawingLink.Source))
                    link.SetColor(Color.white);
            }
        }

        public void EndLink(UIPairingSnippet target)
        {
            if (_drawingLink == null)
                return;

            // Every preview color is cleared before deciding, so a cancelled drag leaves no
            // highlights.
            foreach (var link in Links)
            {
                link.SetColor(Color.white);
            }

            // A null target or a target on the source's own side fails here, and the pending link
            // is destroyed.
            if (CanDrawTo(target))
            {
                _drawingLink.SetTarget(target);
                // Conflicts are gathered first because Links can't change while it is being
                // enumerated.
                List<UIPairingLink> toDelete = new List<UIPairingLink>();
                foreach (var link in Links)
                {
                    if (link.Contains(_drawingLink.Source) || link.Contains(target))
                    {
                        toDelete.Add(link);
                    }
                }
                foreach (var link in toDelete)
                {
                    // Snippets that lose their link flash the wrong color; the new pair flashes
                    // white.
                    if (!_drawingLink.Contains(link.Source))
						link.Source.PlayEffect(VTSStyles.WrongColor);
					if (!_drawingLink.Contains(link.Target))
						link.Target.PlayEffect(VTSStyles.WrongColor);
					Links.Remove(link);
                    Destroy(link.gameObject);
				}
                _drawingLink.Source.PlayEffect(Color.white);
				_drawingLink.Target.PlayEffect(Color.white);
				Links.Add(_drawingLink);
                OnLinkAdded();
            }
            else
            {
                Destroy(_drawingLink.gameObject);
            }
            _drawingLink = null;
        }

        public void DestroyAllLinks()
        {
            foreach (var link in Links)
            {
                Destroy(link.gameObject);
            }
            Links.Clear();
        }

        /// <summary>
        /// Returns null for an invalid pair; the link it builds is neither added to Links nor
        /// announced through OnLinkAdded.
        /// </summary>
        public UIPairingLink CreateLink(UIPairingSnippet from, UIPairingSnippet to)
        {
            if (!CanDrawTo(from, to))
                return null;
            UIPairingLink link = Prefabs.Instantiate<UIPairingLink>();
			_linksContainer.AddChildNormalized(link);
            link.SetSource(from);
            link.SetTarget(to);
            return link;
        }

        /// <summary>
        /// Only usable while a link is being drawn, since it reads the pending link's source.
        /// </summary>
        public bool CanDrawTo(UIPairingSnippet target)
        {
            return CanDrawTo(_drawingLink.Source, target);
        }

        /// <summary>
        /// Either direction is accepted: from-side to to-side, or the reverse.
        /// </summary>
        private bool CanDrawTo(UIPairingSnippet source, UIPairingSnippet target)
        {
            if (source == null || target == null)
                return false;
            return (_from.Contains(source) && _to.Contains(target)) ||
                (_to.Contains(source) && _from.Contains(target));
        }
    }
}
