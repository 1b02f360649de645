/*
 * Renders one Razor component of type TComponent to MJML markup through a BlazorTemplater
 * Templater, then converts that markup to HTML with Mjml.Net. Callers chain service registrations,
 * Set calls and an optional layout, then call Generate; each builder method returns the same
 * instance. Parameter values are collected in a dictionary keyed by property name and passed to
 * the templater only at render time.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using BlazorTemplater;
using Microsoft.AspNetCore.Components;
using Mjml.Net;

namespace valdetor.Email.TemplateGenerator
{
	public class TemplateGenerator<TComponent> where TComponent : Microsoft.AspNetCore.Components.IComponent
	{
		private const string ChildContent = "ChildContent";
		private static readonly Type TComponentType = typeof(TComponent);

		private readonly Templater templater;
		/// <summary>
		/// Keys are property names compared ordinally. Set adds with Dictionary.Add, so setting the
		/// same property twice on one generator throws ArgumentException.
		/// </summary>
		private readonly Dictionary<string, object> parameters = new(StringComparer.Ordinal);

		public TemplateGenerator()
		{
			templater = new Templater();
		}

		public TemplateGenerator<TComponent> AddServiceProvider(IServiceProvider serviceProvider)
		{
			templater.AddServiceProvider(serviceProvider);
			return this;
		}

		public TemplateGenerator<TComponent> AddService<TContract, TImplementation>(TImplementation implementation)
			where TImplementation : TContract
		{
			templater.AddService<TContract, TImplementation>(implementation);
			return this;
		}

		public TemplateGenerator<TComponent> AddService<TImplementation>(TImplementation implementation)
		{
			templater.AddService(implementation);
			return this;
		}

		public TemplateGenerator<TComponent> Set<TValue>(Expression<Func<TComponent, TValue>> parameterSelector,
			TValue value)
		{
			// The name is validated before it is stored, so a bad selector fails at Set time
			// rather than during rendering.
			parameters.Add(GetParameterName(parameterSelector), value);
			return this;
		}

		/// <summary>
		/// Gets the name of the parameter from a property selector expression.
		/// Ensures that the property exists on the component and that it's decorated with <see cref="ParameterAttribute"/>.
		/// </summary>
		/// <example>parameterSelector = x => x.MyProperty returns "MyProperty"</example>
		private static string GetParameterName<TValue>(Expression<Func<TComponent, TValue>> parameterSelector)
		{
			if (parameterSelector == null)
			{
				throw new ArgumentNullException(nameof(parameterSelector));
			}

			// Only a direct property access passes this check, such as x => x.Model; a method call
			// or field access is rejected here.
			if (parameterSelector.Body is not MemberExpression memberExpression
				|| memberExpression.Member is not PropertyInfo propertyInfo)
			{
				throw new ArgumentException(
					$"The parameter selector '{parameterSelector}' does not resolve to a public property on the component '{typeof(TComponent)}'.",
					nameof(parameterSelector));
			}

			// A property found through a base type is looked up again on TComponent by name and
			// type. GetCustomAttribute with inherit set to true also finds ParameterAttribute
			// declared on an overridden base property.
			var componentProperty = propertyInfo.DeclaringType != TComponentType
				? TComponentType.GetProperty(propertyInfo.Name, propertyInfo.PropertyType)
				: propertyInfo;
			var isParameter = componentProperty?.GetCustomAttribute<ParameterAttribute>(true) != null;

			if (componentProperty == null || !isParameter)
			{
				throw new ArgumentException(
					$"The parameter selector '{parameterSelector}' does not resolve to a public property on the component '{typeof(TComponent)}' with a [Parameter] or [CascadingParameter] attribute.",
					nameof(parameterSelector));
			}

			return componentProperty.Name;
		}

		public TemplateGenerator<TComponent> UseLayout<TLayout>() where TLayout : LayoutComponentBase
		{
			templater.UseLayout<TLayout>();
			return this;
		}

		public TemplateGenerator<TComponent> UseLayout(Type layoutType)
		{
			templater.UseLayout(layoutType);
			return this;
		}

		public EmailGeneratorResult Generate()
		{
			// Rendering happens here, using the parameters and services registered so far.
			var componentMarkup = templater.RenderComponent<TComponent>(parameters);
			var mjmlRenderer = new MjmlRenderer();
			// Beautify asks the MJML renderer to produce indented HTML output.
			var options = new MjmlOptions { Beautify = true };
			var renderResult = mjmlRenderer.Render(componentMarkup, options);

			// MJML validation problems do not throw; they come back as strings in Errors next to
			// whatever HTML was produced.
			return new EmailGeneratorResult()
			{
				Html = renderResult.Html,
				Errors = ConvertResult(renderResult.Errors)
			};
		}

		private List<string> ConvertResult(ValidationErrors errors)
		{
			var result = new List<string>();
			foreach (var validationError in errors)
			{
				// Each error becomes one line, for example "Error:<message> LineNumber:3
				// LinePosition:7 Type:<type>".
				result.Add($"{nameof(validationError.Error)}:{validationError.Error} LineNumber:{validationError.Line} LinePosition:{validationError.Column} {nameof(validationError.Type)}:{validationError.Type}");
			}

			return result;
		}
	}
}
