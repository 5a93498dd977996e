/*
 * Lists SCORM vocabularies for interactions and lesson status. Members have no explicit values, so
 * each counts up from 0 in declaration order.
 */
using UnityEngine;

namespace SYDENOR.VTS.PL.SP.Scorm
{
	public enum  EInteractionType {
		true_false,
		choice,
		fill_in,
		long_fill_in,
		matching,
		performance,
		sequencing,
		likert,
		numeric,
		other
	};

	public enum EInteractionResult {
		correct,
		incorrect,
		unanticipated,
		neutral
	};

	public enum EStatus {
		passed,
		completed,
		failed,
		incomplete,
		browsed,
		not_attempted
	};

	public enum ESuccessStatus {
		passed,
		failed,
		unknown
	};

	public enum ECompletionStatus {
		completed,
		incomplete,
		not_attempted,
		unknown
	};
}
