/*
 * Pairs a case's events with the super case row they came from. The constructor rejects null for
 * either argument, though SuperCase can later be replaced through its setter.
 */
using System;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Discovery {

    public class SpeedCase {

        //Events and SUper Case
        public SpeedEvent[] Events { get; }
        public SuperCaseRow SuperCase {get;set; }

        //Methods
        public SpeedCase(SpeedEvent[] events, SuperCaseRow superCase) {
            this.Events = events ?? throw new ArgumentNullException("events");
            this.SuperCase = superCase ?? throw new ArgumentNullException("superCase");
        }
    }
}
