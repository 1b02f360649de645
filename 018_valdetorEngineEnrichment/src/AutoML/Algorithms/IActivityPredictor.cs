using System;
using System.Collections.Generic;

namespace valdetor.Engine.Enrichment.AutoML.Algorithms;

/// <summary>
/// An algorithm that learns to predict activities from case samples.
/// </summary>
public interface IActivityPredictor
{
	string AlgorithmName { get; }

	string Description { get; }

	bool SupportsClassification { get; }

	bool SupportsRegression { get; }

	/// <summary>
	/// onProgress is optional, and testSamples are kept apart from the training data for
	/// evaluation.
	/// </summary>
	AlgorithmTrainingResult Train(
		List<ActivityPredictionSample> trainingSamples,
		List<ActivityPredictionSample> testSamples,
		List<string> activityList,
		AlgorithmConfig config,
		int numericFeatureCount,
		int categoricalFeatureSize,
		Action<string> onProgress = null);

	AlgorithmConfig GetDefaultConfig();

	/// <summary>
	/// The grid can only be as wide as the intensity asked for, which defaults to Medium.
	/// </summary>
	AlgorithmConfig[] GetHyperparameterGrid(SearchIntensity searchIntensity = SearchIntensity.Medium);
}

/// <summary>
/// How wide a hyperparameter search goes.
/// </summary>
public enum SearchIntensity
{
	Low = 0,
	Medium = 1,
	High = 2
}
