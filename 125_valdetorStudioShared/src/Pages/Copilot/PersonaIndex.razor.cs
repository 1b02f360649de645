/*
 * Admin-only page that lists chat personas in a six-column grid under a localized title bar, with
 * edit and delete icons on each row. Rendering branches on PersonasList. When it is null, only the
 * title bar and an empty container appear. When it is empty, a placeholder with a New Persona
 * button appears. Otherwise a header row and one row per persona are shown. Clicks go to
 * EditPersona and AddNewPersona, which navigate to relative edit and create routes through
 * NavigationManager, and to DeletePersona. Column headers come from the localizer L, while the
 * empty-state texts are fixed English markup.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;

namespace valdetor.Studio.Shared.Pages.Copilot
{
	/// <summary>
	/// The page renders inside ValdetorLayout, and a user must satisfy the ValdetorAdminPolicy
	/// authorization policy to reach it.
	/// </summary>
	[Layout(typeof(ValdetorLayout))]
	[Authorize(Policy = "ValdetorAdminPolicy")]
	[Route("/copilot/personas")]
	public class PersonaIndex : ComponentBase
	{
		[Inject]
		public required ValdetorDbService DbService { get; set; }

		[Inject]
		public required NavigationManager Navigator { get; set; }

		/// <summary>
		/// Resolves display strings by key, such as Copilot.Persona.Title for the title bar and
		/// Common.Name for the first column header.
		/// </summary>
		[Inject]
		public required IStringLocalizer<SharedResources> L { get; set; }

		/// <summary>
		/// Decides which branch BuildRenderTree takes. The setter is private, so only this class
		/// can assign the list. Null entries inside it are skipped row by row.
		/// </summary>
		public List<TblChatPersona> PersonasList { get; private set; }

		protected override void OnAfterRender(bool firstRender)
		{
		}

		/// <summary>
		/// The path has no leading slash, so NavigationManager resolves it against the app's base
		/// URI. For example, a persona with Id 7 leads to the base URI followed by
		/// copilot/personas/edit/7.
		/// </summary>
		private void EditPersona(TblChatPersona persona)
		{
			Navigator.NavigateTo($"copilot/personas/edit/{persona.Id}");
		}

		/// <summary>
		/// Resolved the same relative way as the edit route. In this component it is wired only to
		/// the empty-state button.
		/// </summary>
		private void AddNewPersona()
		{
			Navigator.NavigateTo("copilot/personas/create");
		}

		private void DeletePersona(TblChatPersona persona)
		{
		}

		/// <summary>
		/// Sequence numbers are fixed per position in the template, not per item, so every row in
		/// the loop reuses the same numbers. Blazor's diffing depends on them staying stable from
		/// one render to the next.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			__builder.OpenElement(0, "div");
			__builder.AddAttribute(1, "class", "tw-p-3 tw-space-y-3 tw-w-full tw-h-full tw-flex tw-flex-col tw-overflow-hidden tw-font-Poppins");
			__builder.OpenComponent<TitleBarHeader>(2);
			// LocalizedString converts to its Value. The explicit cast makes the boxed parameter a
			// plain string instead of the LocalizedString object.
			__builder.AddComponentParameter(3, "Title", (object)(string)L["Copilot.Persona.Title"]);
			__builder.AddAttribute(4, "TitleIconContent", new RenderFragment(delegate(RenderTreeBuilder __builder2)
			{
				__builder2.AddMarkupContent(5, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-object-contain tw-h-5 tw-w-5 tw-fill-current\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M0 2v20h24v-20h-24zm13 15h-10v-.417c-.004-1.112.044-1.747 1.324-2.043 1.403-.324 2.787-.613 2.122-1.841-1.973-3.637-.563-5.699 1.554-5.699 2.077 0 3.521 1.985 1.556 5.699-.647 1.22.688 1.51 2.121 1.841 1.284.297 1.328.936 1.323 2.057v.403zm8 0h-6v-2h6v2zm0-4h-6v-2h6v2zm0-4h-6v-2h6v2z\"></path></svg>");
			}));
			__builder.CloseComponent();
			__builder.AddMarkupContent(6, "\r\n\r\n\r\n    ");
			__builder.OpenElement(7, "div");
			__builder.AddAttribute(8, "class", "tw-grow tw-w-full tw-flex tw-flex-col tw-space-y-3 tw-font-Poppins tw-overflow-hidden");
			// With a null list nothing is emitted inside this container, so the page shows only
			// the title bar until the list is assigned.
			if (PersonasList != null)
			{
				// An empty list falls to the placeholder branch. A list holding only null entries
				// still counts as non-empty, so it shows the header row with no data rows.
				if (PersonasList.Any())
				{
					__builder.OpenElement(9, "div");
					__builder.AddAttribute(10, "class", "tw-w-full tw-flex tw-flex-col tw-p-3 tw-rounded-lg  tw-bg-containerwrapper-alternate  tw-overflow-hidden tw-shadow-inner tw-h-full");
					__builder.OpenElement(11, "div");
					__builder.AddAttribute(12, "class", "tw-w-full tw-h-full tw-flex tw-flex-col  tw-font-Poppins tw-rounded-lg tw-divide-y tw-overflow-hidden");
					__builder.OpenElement(13, "div");
					__builder.AddAttribute(14, "class", "tw-bg-background tw-grid tw-gap-3 tw-py-3 tw-px-6 tw-font-bold tw-text-sm tw-text-secondary");
					// There are six tracks: name 1fr, category 0.5fr, description 1fr,
					// instructions 1fr, meta level 0.25fr, and a 0.25fr action column. minmax(0,
					// …) lets long text shrink instead of widening a column. Each data row repeats
					// this exact string, and headers line up with cells only while both stay
					// identical.
					__builder.AddAttribute(15, "style", "grid-template-columns: minmax(0,1fr) minmax(0,0.5fr) minmax(0,1fr) minmax(0,1fr) minmax(0,0.25fr) minmax(0,0.25fr);");
					__builder.OpenElement(16, "div");
					__builder.AddContent(17, L["Common.Name"]);
					__builder.CloseElement();
					__builder.AddMarkupContent(18, "\r\n                            ");
					__builder.OpenElement(19, "div");
					__builder.AddContent(20, L["Common.Category"]);
					__builder.CloseElement();
					__builder.AddMarkupContent(21, "\r\n                            ");
					__builder.OpenElement(22, "div");
					__builder.AddContent(23, L["Common.Description"]);
					__builder.CloseElement();
					__builder.AddMarkupContent(24, "\r\n                            ");
					__builder.OpenElement(25, "div");
					__builder.AddContent(26, L["Copilot.Persona.Instructions"]);
					__builder.CloseElement();
					__builder.AddMarkupContent(27, "\r\n                            ");
					__builder.OpenElement(28, "div");
					__builder.AddContent(29, L["Copilot.Persona.MetaLevel"]);
					__builder.CloseElement();
					// The sixth header cell is left empty and sits above the column holding the
					// edit and delete icons.
					__builder.AddMarkupContent(30, "\r\n                            <div></div>");
					__builder.CloseElement();
					__builder.AddMarkupContent(31, "\r\n\r\n                        ");
					__builder.OpenElement(32, "div");
					__builder.AddAttribute(33, "class", "tw-grow tw-w-full tw-flex tw-flex-col  tw-font-Poppins tw-rounded-b-lg tw-overflow-y-auto tw-divide-y");
					// Rows follow the list's order. In a C# foreach, persona is a fresh variable
					// on each iteration, so each row's click closures act on that row's own
					// persona.
					foreach (TblChatPersona persona in PersonasList)
					{
						// A null entry produces no row and no click handlers. The remaining rows
						// still render.
						if (persona == null)
						{
							continue;
						}
						__builder.OpenElement(34, "div");
						__builder.AddAttribute(35, "class", "tw-grid tw-gap-3 tw-items-center tw-py-3 tw-px-6 tw-font-medium tw-text-xs tw-bg-background tw-text-secondary");
						__builder.AddAttribute(36, "style", "grid-template-columns: minmax(0,1fr) minmax(0,0.5fr) minmax(0,1fr) minmax(0,1fr) minmax(0,0.25fr) minmax(0,0.25fr);");
						__builder.OpenElement(37, "div");
						__builder.AddContent(38, persona.Name);
						__builder.CloseElement();
						__builder.AddMarkupContent(39, "\r\n\r\n                                        ");
						__builder.OpenElement(40, "div");
						__builder.AddContent(41, persona.Category);
						__builder.CloseElement();
						__builder.AddMarkupContent(42, "\r\n                                        ");
						__builder.OpenElement(43, "div");
						__builder.AddContent(44, persona.Description);
						__builder.CloseElement();
						__builder.AddMarkupContent(45, "\r\n                                        ");
						__builder.OpenElement(46, "div");
						__builder.AddContent(47, persona.Instructions);
						__builder.CloseElement();
						__builder.AddMarkupContent(48, "\r\n                                        ");
						__builder.OpenElement(49, "div");
						// AddContent takes the value as an object, so the meta level is shown in
						// its text form.
						__builder.AddContent(50, persona.MetaDataLevel);
						__builder.CloseElement();
						__builder.AddMarkupContent(51, "\r\n\r\n                                        ");
						__builder.OpenElement(52, "div");
						__builder.AddAttribute(53, "class", "tw-flex tw-px-4 tw-items-center tw-justify-between");
						__builder.OpenElement(54, "svg");
						// The MouseEventArgs is ignored. Creating the callback with this as
						// receiver makes Blazor re-render this component after the handler runs.
						__builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, delegate()
						{
							EditPersona(persona);
						}));
						__builder.AddAttribute(56, "xmlns", "http://www.w3.org/2000/svg");
						__builder.AddAttribute(57, "viewBox", "0 0 24 24");
						__builder.AddAttribute(58, "fill", "currentColor");
						__builder.AddAttribute(59, "class", "tw-w-4 tw-h-4 tw-fill-current tw-text-headertext hover:tw-text-headertext-hover tw-cursor-pointer");
						__builder.AddMarkupContent(60, "<title>Edit Action</title>\r\n                                                <path d=\"M21.731 2.269a2.625 2.625 0 00-3.712 0l-1.157 1.157 3.712 3.712 1.157-1.157a2.625 2.625 0 000-3.712zM19.513 8.199l-3.712-3.712-8.4 8.4a5.25 5.25 0 00-1.32 2.214l-.8 2.685a.75.75 0 00.933.933l2.685-.8a5.25 5.25 0 002.214-1.32l8.4-8.4z\"></path>\r\n                                                <path d=\"M5.25 5.25a3 3 0 00-3 3v10.5a3 3 0 003 3h10.5a3 3 0 003-3V13.5a.75.75 0 00-1.5 0v5.25a1.5 1.5 0 01-1.5 1.5H5.25a1.5 1.5 0 01-1.5-1.5V8.25a1.5 1.5 0 011.5-1.5h5.25a.75.75 0 000-1.5H5.25z\"></path>");
						__builder.CloseElement();
						__builder.AddMarkupContent(61, "\r\n\r\n                                            ");
						__builder.OpenElement(62, "svg");
						// Uses the same pattern as the edit icon, passing the row's persona to
						// DeletePersona.
						__builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, delegate()
						{
							DeletePersona(persona);
						}));
						__builder.AddAttribute(64, "class", "tw-w-4 tw-h-4 hover:tw-text-danger tw-cursor-pointer");
						__builder.AddAttribute(65, "fill", "currentColor");
						__builder.AddAttribute(66, "clip-rule", "evenodd");
						__builder.AddAttribute(67, "fill-rule", "evenodd");
						__builder.AddAttribute(68, "stroke-linejoin", "round");
						__builder.AddAttribute(69, "stroke-miterlimit", "2");
						__builder.AddAttribute(70, "viewBox", "0 0 24 24");
						__builder.AddAttribute(71, "xmlns", "http://www.w3.org/2000/svg");
						__builder.AddMarkupContent(72, "<path d=\"m20.015 6.506h-16v14.423c0 .591.448 1.071 1 1.071h14c.552 0 1-.48 1-1.071 0-3.905 0-14.423 0-14.423zm-5.75 2.494c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-4.5 0c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-.75-5v-1c0-.535.474-1 1-1h4c.526 0 1 .465 1 1v1h5.254c.412 0 .746.335.746.747s-.334.747-.746.747h-16.507c-.413 0-.747-.335-.747-.747s.334-.747.747-.747zm4.5 0v-.5h-3v.5z\" fill-rule=\"nonzero\"></path>");
						__builder.CloseElement();
						__builder.CloseElement();
						__builder.CloseElement();
					}
					// Closes the rows container, the grid wrapper and the outer panel opened for
					// the non-empty branch, in that order. Each row's own divs were already closed
					// inside the loop.
					__builder.CloseElement();
					__builder.CloseElement();
					__builder.CloseElement();
				}
				else
				{
					__builder.OpenElement(73, "div");
					__builder.AddAttribute(74, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-p-3 tw-rounded-lg tw-divide-y tw-bg-containerwrapper-alternate tw-overflow-y-auto tw-shadow-inner");
					__builder.OpenElement(75, "div");
					__builder.AddAttribute(76, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-space-y-2 tw-items-center tw-justify-center");
					__builder.AddMarkupContent(77, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" class=\"tw-object-contain tw-h-8 tw-fill-current tw-text-secondary\"><path d=\"M12 18l1.291-4h-4.291l6.584-7-1.375 4h3.791l-6 7zm1.5-16c-5.288 0-9.649 3.914-10.377 9h-3.123l4 5.917 4-5.917h-2.847c.711-3.972 4.174-7 8.347-7 4.687 0 8.5 3.813 8.5 8.5s-3.813 8.5-8.5 8.5c-3.015 0-5.662-1.583-7.171-3.957l-1.2 1.775c1.916 2.536 4.948 4.182 8.371 4.182 5.797 0 10.5-4.702 10.5-10.5s-4.703-10.5-10.5-10.5z\"></path></svg>\r\n                        ");
					__builder.AddMarkupContent(78, "<div class=\"tw-text-secondary tw-font-Poppins tw-font-semibold\">No Personas</div>\r\n                        ");
					__builder.AddMarkupContent(79, "<div class=\"tw-text-secondary tw-pb-3\">Get started by creating a new persona.</div>\r\n                        ");
					// The large button's click is passed to SuperButton as a component parameter
					// named onclick, with AddNewPersona as its handler.
					__builder.OpenComponent<SuperButton>(80);
					__builder.AddComponentParameter(81, "ButtonSize", (object)ButtonSize.Large);
					__builder.AddComponentParameter(82, "onclick", (object)EventCallback.Factory.Create<MouseEventArgs>(this, AddNewPersona));
					__builder.AddAttribute(83, "ChildContent", new RenderFragment(delegate(RenderTreeBuilder __builder2)
					{
						__builder2.AddMarkupContent(84, "<div class=\"tw-flex tw-items-center tw-space-x-2\"><svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-w-6 tw-h-6\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M0 2v20h24v-20h-24zm13 15h-10v-.417c-.004-1.112.044-1.747 1.324-2.043 1.403-.324 2.787-.613 2.122-1.841-1.973-3.637-.563-5.699 1.554-5.699 2.077 0 3.521 1.985 1.556 5.699-.647 1.22.688 1.51 2.121 1.841 1.284.297 1.328.936 1.323 2.057v.403zm8 0h-6v-2h6v2zm0-4h-6v-2h6v2zm0-4h-6v-2h6v2z\"></path></svg>\r\n                                <div class=\"tw-whitespace-nowrap\">New Persona</div></div>");
					}));
					__builder.CloseComponent();
					__builder.CloseElement();
					__builder.CloseElement();
				}
			}
			// These two closes end the list container and the page root. They run whichever branch
			// was taken, including the null case.
			__builder.CloseElement();
			__builder.CloseElement();
		}
	}
}
