/*
 * Implements a textarea that detects mention triggers from key presses and shows a dropdown for
 * the active trigger. Child trigger components are rendered inside a fixed cascading value of this
 * instance and register themselves by character. Each keydown runs HandleInputTrigger. A Space
 * arms trigger detection, and a following shifted key that matches a registered character starts a
 * mention. Further keys build that mention's search string and report it to its trigger.
 * SelectValue, called from outside, rewrites the trigger and search string in InputValue as the
 * trigger followed by the chosen value in parentheses, then clears the mention state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace valdetor.Blazor.SimpleComponents.Inputs.Mention
{
    public class ValdetorInputMention : ComponentBase
    {
        [Parameter] public RenderFragment MentionTriggers { get; set; }
        [Parameter] public string Placeholder { get; set; } 

        /// <summary>
        /// Registered child triggers, one per character; null until the first trigger registers.
        /// </summary>
        public List<ValdetorInputMentionTrigger> Triggers { get; private set; }

        /// <summary>
        /// Set by a Space keydown and cleared by the next key that is not pressed with Shift, so
        /// triggers are recognised only right after a space.
        /// </summary>
        public bool CaptureNextTrigger { get; private set; }
        public int? CaretPosition { get; private set; }
        public bool CaptureText { get; private set; }

        
        /// <summary>
        /// Trigger and mention being typed; both are null when no mention is active, and Enter or
        /// SelectValue resets them together.
        /// </summary>
        public ValdetorInputMentionTrigger CurrentTrigger { get; private set; }
        public InputMention CurrentMention { get; private set; }
        
        public string CapturedText { get; private set; }
        /// <summary>
        /// Every mention started so far, kept after the mention ends; SelectValue writes
        /// ResultValue into the entry that was current.
        /// </summary>
        public List<InputMention> Mentions { get; private set; }

        /// <summary>
        /// Controls whether BuildRenderTree shows the current trigger's SearchItems below the
        /// textarea.
        /// </summary>
        public bool DropDownVisible { get; private set; }
        
        #region Value

        [Parameter] public string? InputValue { get; set; }

        #endregion

        

        #region Javascript

        public string MentionInputId { get; set; }
        [Inject] public IJSRuntime JSRuntime { get; set; } = null!;
        [Inject] public NavigationManager Navigator { get; set; } = null!;
        public ValdetorInputMentionInterop MentionInterop { get; private set; }

        #endregion
        
        protected override void OnInitialized()
        {
            // A fresh Guid per instance keeps the textarea id distinct when several of these
            // components share a page.
            MentionInputId = $"mention_input_{Guid.NewGuid()}";
            MentionInterop = new ValdetorInputMentionInterop(JSRuntime, Navigator);
        }
        
        internal void AddInputTriggerComponentReference(ValdetorInputMentionTrigger valdetorInputMentionTrigger)
        {
            if (Triggers == null)
                Triggers = new List<ValdetorInputMentionTrigger>();

            // Registration is keyed by TriggerCharacter, so a second trigger for the same
            // character is ignored and the first one keeps handling it.
            if (!Triggers.Any(x => x.TriggerCharacter == valdetorInputMentionTrigger.TriggerCharacter))
                Triggers.Add(valdetorInputMentionTrigger);
        }
        
        internal void AddMention(InputMention inputMention)
        {
            if (Mentions == null)
                Mentions = new List<InputMention>();

            // Mentions whose Id is already in the list are not added again.
            if (!Mentions.Any(x => x.Id == inputMention.Id))
                Mentions.Add(inputMention);
        }

        /// <summary>
        /// The mention-text branch runs first and does not return, so a Space typed during a
        /// mention is appended to the search string and then also arms detection of a new trigger.
        /// </summary>
        private async Task HandleInputTrigger(KeyboardEventArgs args)
        {
            
            // Capture continued text while a mention is active
            if (CaptureText)
            {
                // Stop
                if (args.Code == "Enter")
                {
                    CaptureText = false;
                    CurrentMention = null;
                    CurrentTrigger = null;
                    DropDownVisible = false;
                }
                else
                {
                    if (CurrentMention != null)
                    {
                        // Only single-character keys are appended, since named keys such as
                        // Backspace have longer Key values. Backspace on an empty search string
                        // leaves it unchanged. For example, typing j, o, Backspace gives "j".
                        if (args.Key?.Length == 1)
                            CurrentMention.SearchString += args.Key;
                        else if (args.Key == "Backspace" && !string.IsNullOrEmpty(CurrentMention.SearchString))
                            CurrentMention.SearchString = CurrentMention.SearchString.Substring(0, CurrentMention.SearchString.Length - 1);
                        
                        if(CurrentTrigger != null)
                            await CurrentTrigger.OnQueryTextChanged.InvokeAsync(CurrentMention.SearchString);
                        
                        Console.WriteLine(CurrentMention.SearchString);
                    }
                }
            }
            
            // Enable capture new trigger
            if (args.Code == "Space")
            {
                CaptureNextTrigger = true;
                return;
            }
            
            // Capture new trigger
            if (CaptureNextTrigger)
            {
                // Only keys pressed with Shift held can start a mention; a lone Shift keydown
                // keeps detection armed for the shifted key that follows.
                if (args.ShiftKey)
                {
                    if (args.Key != "Shift")
                    {
                        // Compares Key with the trigger character as a string, so Key "@" matches
                        // TriggerCharacter '@'; a null Key becomes "" and matches no trigger.
                        var trigger = Triggers?.FirstOrDefault(x => (args.Key ?? "") == $"{x.TriggerCharacter}");

                        if (trigger != null)
                        {
                            // New Mention detected
                            CaptureText = true;
                            var mention = new InputMention()
                            {
                                TriggerId = trigger.Id
                                
                            };
                            // The new mention is tied to its trigger through TriggerId and becomes
                            // the entry that later keys and SelectValue update.
                            AddMention(mention);
                            
                            CurrentTrigger = trigger;
                            CurrentMention = mention;
                            
                            await trigger.OnTriggered.InvokeAsync(trigger.TriggerCharacter);

                            // The dropdown opens only after the OnTriggered handler has completed.
                            DropDownVisible = true;


                        }
                        else
                        {
                            CaptureNextTrigger = false;
                        }
                    }
                }
                else
                {
                    CaptureNextTrigger = false;
                }
            }
        }

        public void SelectValue(string value)
        {
            // With trigger '@', search string "jo" and value "John", original is "@jo" and
            // newValue is "@(John)"; Replace changes every occurrence of "@jo" in InputValue.
            string original = $"{CurrentTrigger?.TriggerCharacter}{CurrentMention?.SearchString}";
            string newValue = $"{CurrentTrigger?.TriggerCharacter}({value})";

            if (CurrentMention != null)
                CurrentMention.ResultValue = value;

            // InputValue follows the textarea only through onchange, so the replacement acts on
            // the value from the last change event, not on keys typed since.
            if (InputValue != null)
            {
                InputValue = InputValue.Replace(original, newValue);    
            }
            else
            {
                InputValue = $"{CurrentTrigger?.TriggerCharacter}({value})";
            }
            
            
            // Same reset as Enter, which ends the mention and closes the dropdown.
            CaptureText = false;
            CurrentMention = null;
            CurrentTrigger = null;
            DropDownVisible = false;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // IsFixed makes the cascade deliver this instance once without tracking changes;
            // triggers inside MentionTriggers receive it and register in their OnInitialized.
            builder.OpenComponent<CascadingValue<ValdetorInputMention>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "IsFixed", true);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(4, MentionTriggers);
                content.AddMarkupContent(5, "\r\n    ");
                content.OpenElement(6, "div");
                content.AddAttribute(7, "class", "tw-relative");
                content.OpenElement(8, "textarea");
                content.AddAttribute(9, "id", MentionInputId);
                content.AddAttribute(10, "class", "tw-w-full");
                content.AddAttribute(11, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleInputTrigger));
                content.AddAttribute(12, "value", BindConverter.FormatValue(InputValue));
                // The binder writes InputValue on the textarea change event, and
                // SetUpdatesAttributeName tells the renderer that this event updates the value
                // attribute.
                content.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, value => InputValue = value, InputValue));
                content.SetUpdatesAttributeName("value");
                content.CloseElement();

                if (DropDownVisible)
                {
                    content.OpenElement(14, "div");
                    content.AddAttribute(15, "class", "tw-w-full tw-h-96 tw-border tw-overflow-y-auto");
                    // Nothing appears inside the dropdown when there is no current trigger or it
                    // has no SearchItems.
                    content.AddContent(16, CurrentTrigger?.SearchItems);
                    content.CloseElement();
                }

                content.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
