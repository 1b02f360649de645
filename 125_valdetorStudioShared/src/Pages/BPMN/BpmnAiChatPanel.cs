using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Studio.CoPilot.Services;

namespace valdetor.Studio.Shared.Pages.BPMN
{
    /// <summary>
    /// The BPMN editor's AI panel: each message the user sends is a process description that the
    /// generation service turns into BPMN XML, with the canvas's current XML passed along so that
    /// the model can change the diagram rather than start over. Generated XML goes onto the canvas
    /// through LoadGeneratedXmlAsync; questions and errors from the service are shown as replies.
    /// </summary>
    public class BpmnAiChatPanel : ComponentBase
    {
        [Parameter]
        public Guid TenantId { get; set; }

        [Parameter]
        public Func<Task<string>> GetCanvasXmlAsync { get; set; }

        [Parameter]
        public Func<string, Task<bool>> LoadGeneratedXmlAsync { get; set; }

        [Inject]
        public required IBpmnGenerationService BpmnGenerationService { get; set; }

        private readonly List<(bool FromUser, string Text)> _messages = new();

        private string _input = string.Empty;

        private bool _busy;

        private async Task SendAsync()
        {
            var description = _input?.Trim();
            if (_busy || string.IsNullOrEmpty(description))
            {
                return;
            }

            _busy = true;
            _input = string.Empty;
            _messages.Add((true, description));
            try
            {
                var currentXml = GetCanvasXmlAsync == null ? null : await GetCanvasXmlAsync();
                var result = await BpmnGenerationService.GenerateAsync(new BpmnGenerationRequest
                {
                    TenantId = TenantId,
                    Description = description,
                    CurrentXml = currentXml
                });

                if (!result.Success)
                {
                    _messages.Add((false, result.ErrorMessage ?? "The diagram could not be generated."));
                }
                else if (result.Questions != null && result.Questions.Count > 0)
                {
                    _messages.Add((false, string.Join(Environment.NewLine, result.Questions)));
                }
                else if (LoadGeneratedXmlAsync != null && await LoadGeneratedXmlAsync(result.Xml))
                {
                    _messages.Add((false, $"Diagram updated ({result.ModelDisplayName})."));
                }
                else
                {
                    _messages.Add((false, "The generated diagram could not be loaded."));
                }
            }
            catch (Exception ex)
            {
                _messages.Add((false, ex.Message));
            }
            finally
            {
                _busy = false;
            }
        }

        private async Task HandleKeyDown(KeyboardEventArgs args)
        {
            if (args.Key == "Enter" && !args.ShiftKey)
            {
                await SendAsync();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-w-80 tw-flex-shrink-0 tw-border tw-border-headertext/20 tw-rounded-lg tw-bg-containerwrapper tw-overflow-hidden");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-flex-1 tw-overflow-auto tw-p-3 tw-space-y-2 tw-text-sm");
            foreach (var (fromUser, text) in _messages)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", fromUser
                    ? "tw-ml-6 tw-p-2 tw-rounded-lg tw-bg-primary/10 tw-whitespace-pre-wrap"
                    : "tw-mr-6 tw-p-2 tw-rounded-lg tw-bg-background tw-whitespace-pre-wrap");
                builder.AddContent(6, text);
                builder.CloseElement();
            }
            if (_busy)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "tw-text-xs tw-text-headertext-inactive");
                builder.AddContent(9, "Generating...");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-flex tw-gap-2 tw-p-2 tw-border-t tw-border-headertext/20");
            builder.OpenElement(12, "textarea");
            builder.AddAttribute(13, "class", "tw-flex-1 tw-text-sm tw-rounded tw-border tw-p-1 tw-resize-none");
            builder.AddAttribute(14, "rows", "3");
            builder.AddAttribute(15, "placeholder", "Describe the process");
            builder.AddAttribute(16, "disabled", _busy);
            builder.AddAttribute(17, "value", _input);
            builder.AddAttribute(18, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { if (!_busy) _input = e.Value?.ToString() ?? string.Empty; }));
            builder.AddAttribute(19, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            builder.CloseElement();
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "type", "button");
            builder.AddAttribute(22, "class", "tw-px-3 tw-rounded tw-bg-primary tw-text-white tw-text-xs tw-font-bold");
            builder.AddAttribute(23, "disabled", _busy);
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendAsync));
            builder.AddContent(25, "Send");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
