/*
 * Holds one node of a process map: its grid position (X, Y), flags for virtual, start and end
 * nodes, an optional attached object, and its connection anchors sorted into lists by side.
 * Anchors enter through AddPort, which files each into the top, left, bottom or right list.
 * ArrangeAnchors then derives backbone, left and right sublists from the top and bottom anchors
 * and sorts those two lists by the X of each anchor's FromNode. The constructor and Reset share
 * InitAnchors, and PrintDebug dumps the fields and lists for tracing.
 */
using System.Text;

namespace valdetor.Super.ProcessMap
{
    /// <summary>
    /// As a record, generated equality compares every property, so two nodes with equal values but
    /// different list instances are not equal.
    /// </summary>
    public record ProcessNode
    {
        public ProcessNode(string name, Object? nodeRef = null)
        {
            Name = name;
            NodeObject = nodeRef;
            // Gives every anchor list a fresh empty instance, so a new node never exposes a null
            // list.
            InitAnchors();
        }
        public string Name { get; private set; }
        public int X { get; set; }
        public int Y { get; set; }
        public bool Virtual { get; set; }
        public bool IsStartNode { get; set; }
        public bool IsEndNode { get; set; }
        /// <summary>
        /// AddPort never fills this list; ArrangeAnchors only makes sure it is non-null.
        /// </summary>
        public List<ProcessAnchor>? Anchors { get; set; }
        public List<ProcessAnchor>? TopAnchors { get; private set; }
        public List<ProcessAnchor>? TopLeftAnchors { get; private set; }
        public List<ProcessAnchor>? TopRightAnchors { get; private set; }
        public List<ProcessAnchor>? BottomAnchors { get; private set; }
        public List<ProcessAnchor>? BottomLeftAnchors { get; private set; }
        public List<ProcessAnchor>? BottomRightAnchors { get; private set; }
        public List<ProcessAnchor>? LeftAnchors { get; private set; }
        public List<ProcessAnchor>? RightAnchors { get; private set; }
        /// <summary>
        /// Rebuilt from TopAnchors on every ArrangeAnchors call, holding the backbone anchors
        /// flagged Above.
        /// </summary>
        public List<ProcessAnchor>? TopBackBoneAnchors { get; private set; }
        public List<ProcessAnchor>? BottomBackBoneAnchors { get; private set; }
        public Object? NodeObject { get; set; }

        /// <summary>
        /// Builds a multi-line dump: the name, position and flags, then a header for each anchor
        /// list followed by each anchor's own PrintDebug text; a null list prints only its header.
        /// </summary>
        public string PrintDebug()
        {
            var debugInformation = new StringBuilder();

            debugInformation.AppendLine(String.Empty);
            debugInformation.AppendLine($"Printing Process Node Information");
            debugInformation.AppendLine($"{nameof(this.Name)}:{Name}");
            debugInformation.AppendLine($"{nameof(this.X)}:{X}");
            debugInformation.AppendLine($"{nameof(this.Y)}:{Y}");
            debugInformation.AppendLine($"{nameof(this.Virtual)}:{Virtual}");
            debugInformation.AppendLine($"{nameof(this.IsStartNode)}:{IsStartNode}");
            debugInformation.AppendLine($"{nameof(this.IsEndNode)}:{IsEndNode}");
            debugInformation.AppendLine(String.Empty);

            debugInformation.AppendLine($"Printing Anchors");
            this.Anchors?.ForEach(a => debugInformation.AppendLine(a.PrintDebug()));

            debugInformation.AppendLine($"Printing {nameof(this.TopAnchors)}");
            this.TopAnchors?.ForEach(a => debugInformation.AppendLine(a.PrintDebug()));

            debugInformation.AppendLine($"Printing {nameof(this.TopLeftAnchors)}");
            this.TopLeftAnchors?.ForEach(a => debugInformation.AppendLine(a.PrintDebug()));


            debugInformation.AppendLine($"Printing {nameof(this.TopRightAnchors)}");
            this.TopRightAnchors?.ForEach(a => debugInformation.AppendLine(a.PrintDebug()));

            debugInformation.AppendLine($"Printing {nameof(this.BottomAnchors)}");
            this.BottomAnchors?.ForEach(a => debugInformation.AppendLine(a.PrintDebug()));

            debugInformation.AppendLine($"Printing {nameof(this.BottomLeftAnchors)}");
            this.BottomLeftAnchors?.ForEach(a => debugInformation.AppendLine(a.PrintDebug()));

            debugInformation.AppendLine($"Printing {nameof(this.BottomRightAnchors)}");
            this.BottomRightAnchors?.ForEach(a => debugInformation.AppendLine(a.PrintDebug()));


            debugInformation.AppendLine($"Printing {nameof(this.LeftAnchors)}");
            this.LeftAnchors?.ForEach(a => debugInformation.AppendLine(a.PrintDebug()));


            debugInformation.AppendLine($"Printing {nameof(this.RightAnchors)}");
            this.RightAnchors?.ForEach(a => debugInformation.AppendLine(a.PrintDebug()));


            debugInformation.AppendLine($"Printing {nameof(this.TopBackBoneAnchors)}");
            this.TopBackBoneAnchors?.ForEach(a => debugInformation.AppendLine(a.PrintDebug()));

            debugInformation.AppendLine($"Printing {nameof(this.BottomBackBoneAnchors)}");
            this.BottomBackBoneAnchors?.ForEach(a => debugInformation.AppendLine(a.PrintDebug()));

            return debugInformation.ToString();
        }
        /// <summary>
        /// Clears the start and end flags and gives every anchor list a new empty instance; Name,
        /// X, Y, Virtual and NodeObject keep their values.
        /// </summary>
        public void Reset()
        {
            this.InitAnchors();
            this.IsEndNode = false;
            this.IsStartNode = false;
        }
        /// <summary>
        /// Replaces each list rather than clearing it, so a caller still holding an old list keeps
        /// its old contents.
        /// </summary>
        private void InitAnchors()
        {
            this.Anchors = new List<ProcessAnchor>();

            this.TopAnchors = new List<ProcessAnchor>();
            this.TopLeftAnchors = new List<ProcessAnchor>();
            this.TopRightAnchors = new List<ProcessAnchor>();
            this.TopBackBoneAnchors = new List<ProcessAnchor>();



            this.BottomAnchors = new List<ProcessAnchor>();
            this.BottomLeftAnchors = new List<ProcessAnchor>();
            this.BottomRightAnchors = new List<ProcessAnchor>();
            this.BottomBackBoneAnchors = new List<ProcessAnchor>();

            this.LeftAnchors = new List<ProcessAnchor>();
            this.RightAnchors = new List<ProcessAnchor>();

        }
        /// <summary>
        /// Files a port into one of the four side lists; any position outside Top, Left, Bottom and
        /// Right adds nothing. The corner, backbone and Anchors lists are not touched here.
        /// </summary>
        public void AddPort(ProcessAnchor port, PortPostion postion)
        {
            try
            {
                // This throw is caught below, so the caller receives the exception built in the
                // catch instead of this one.
                if (port == null)
                {
                    throw new ArgumentNullException(nameof(port));
                }


                switch (postion)
                {
                    case PortPostion.Top:
                        this.TopAnchors = this.TopAnchors ?? new List<ProcessAnchor>();
                        this.TopAnchors.Add(port);
                        break;
                    case PortPostion.Left:
                        this.LeftAnchors = this.LeftAnchors ?? new List<ProcessAnchor>();
                        this.LeftAnchors.Add(port);
                        break;
                    case PortPostion.Bottom:
                        this.BottomAnchors = this.BottomAnchors ?? new List<ProcessAnchor>();
                        this.BottomAnchors.Add(port);
                        break;
                    case PortPostion.Right:
                        this.RightAnchors = this.RightAnchors ?? new List<ProcessAnchor>();
                        this.RightAnchors.Add(port);
                        break;
                }


            }
            catch (Exception)
            {
                // Any failure in the try, whatever its type, reaches the caller as an
                // ArgumentNullException whose parameter name is this text.
                throw new ArgumentNullException($"Unable to add port {nameof(port)}");
            }
        }

        /// <summary>
        /// Runs the split before the sort, so center anchors alternate in the list order at entry.
        /// When a side has no backbone anchor, that side's left and right lists keep whatever they
        /// held before.
        /// </summary>
        public void ArrangeAnchors()
        {
            try
            {
                // Null-guards every list so the LINQ below cannot meet null; after this, the !=
                // null checks further down always pass.
                this.Anchors = this.Anchors ?? new List<ProcessAnchor>();
                this.TopAnchors = this.TopAnchors ?? new List<ProcessAnchor>();
                this.TopLeftAnchors = this.TopLeftAnchors ?? new List<ProcessAnchor>();
                this.TopRightAnchors = this.TopRightAnchors ?? new List<ProcessAnchor>();

                this.BottomAnchors = this.BottomAnchors ?? new List<ProcessAnchor>();
                this.BottomLeftAnchors = this.BottomLeftAnchors ?? new List<ProcessAnchor>();
                this.BottomRightAnchors = this.BottomRightAnchors ?? new List<ProcessAnchor>();

                this.LeftAnchors = this.LeftAnchors ?? new List<ProcessAnchor>();
                this.RightAnchors = this.RightAnchors ?? new List<ProcessAnchor>();

                this.TopBackBoneAnchors = this.TopBackBoneAnchors ?? new List<ProcessAnchor>();
                this.BottomBackBoneAnchors = this.BottomBackBoneAnchors ?? new List<ProcessAnchor>();



                // Top Anchors
                if (this.TopAnchors != null)
                {
                    // All TopAnchors that fall directly above the node
                    this.TopBackBoneAnchors = this.TopAnchors.Where(x => x.IsBackbone && x.Above).ToList();

                    // If backbone nodes exist, rearrage them
                    if (this.TopBackBoneAnchors.Any())
                    {

                        // All other TopAnchors 
                        this.TopLeftAnchors = this.TopAnchors.Where(x => !x.IsBackbone && x.Left).ToList();
                        this.TopRightAnchors = this.TopAnchors.Where(x => !x.IsBackbone && x.Right).ToList();

                        // Any non backbone anchors that are top center
                        var TopCenterAnchors = this.TopAnchors.Where(x => !x.IsBackbone && x.SameX && !this.TopLeftAnchors.Contains(x) && !this.TopRightAnchors.Contains(x)).ToList();

                        // Center anchors are the SameX ones that neither the Left nor the Right
                        // filter picked, so no anchor is placed on both sides.
                        if (TopCenterAnchors != null && TopCenterAnchors.Any())
                        {
                            // Split the records into two (odd and evens)
                            var Odd = TopCenterAnchors.Where((item, index) => index % 2 != 0);
                            // Alternates by index in the center list: indexes 0, 2, 4 go right and
                            // 1, 3 go left. With center anchors A, B, C, A and C are appended to
                            // TopRightAnchors and B to TopLeftAnchors, after the anchors the
                            // Left/Right filters chose.
                            var Even = TopCenterAnchors.Where((item, index) => index % 2 == 0);
                            this.TopLeftAnchors.AddRange(Odd);
                            this.TopRightAnchors.AddRange(Even);
                        }
                    }
                }

                // Mirrors the top logic, using Below instead of Above for backbone anchors and the
                // same even-right, odd-left alternation.
                if (this.BottomAnchors != null)
                {
                    this.BottomBackBoneAnchors = this.BottomAnchors.Where(x => x.IsBackbone && x.Below).ToList();

                    if (this.BottomBackBoneAnchors.Any())
                    {
                        this.BottomLeftAnchors = this.BottomAnchors.Where(x => !x.IsBackbone && x.Left).ToList();
                        this.BottomRightAnchors = this.BottomAnchors.Where(x => !x.IsBackbone && x.Right).ToList();
                        // Any non backbone anchors that are bottom center
                        var BottomCenterAnchors = this.BottomAnchors.Where(x => !x.IsBackbone && x.SameX && !this.BottomLeftAnchors.Contains(x) && !this.BottomRightAnchors.Contains(x)).ToList();

                        if (BottomCenterAnchors != null && BottomCenterAnchors.Any())
                        {
                            // Split the records into two (odd and evens)
                            var Odd = BottomCenterAnchors.Where((item, index) => index % 2 != 0);
                            var Even = BottomCenterAnchors.Where((item, index) => index % 2 == 0);
                            this.BottomLeftAnchors.AddRange(Odd);
                            this.BottomRightAnchors.AddRange(Even);
                        }
                    }
                }

                // Order Top and Bottom Anchors by X Position
                if (this.TopAnchors != null)
                {
                    // OrderBy is stable, so anchors whose FromNode shares an X keep their relative
                    // order; the sublists built above were filtered before this sort.
                    this.TopAnchors = this.TopAnchors.OrderBy(x => x.FromNode.X).ToList();
                }

                if (this.BottomAnchors != null)
                {
                    this.BottomAnchors = this.BottomAnchors.OrderBy(x => x.FromNode.X).ToList();
                }

            }
            catch (Exception)
            {
                // As in AddPort, the caught exception is replaced, so its own type and stack trace
                // do not reach the caller.
                throw new ArgumentNullException($"Unable to ArrangeAnchors");
            }
        }
    }
}
