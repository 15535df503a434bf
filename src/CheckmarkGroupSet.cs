/*
 * Holds a description and a verification mode fixed at construction, plus a list of
 * CheckmarkGroupObject items that callers fill through CheckmarkGroups.
 */
using System;
using System.Collections.Generic;

namespace Torlatix.WelleLia.WebStations.DataVerification {
	public class CheckmarkGroupSet {
		private String _description;
		private FieldVerificationMode _verificationMode;

		public CheckmarkGroupSet(String description, FieldVerificationMode verificationMode) {
			// A null description fails the assertion.
			Assertions.ArgumentNotNull(description != null);
			_description = description;
			_verificationMode = verificationMode;
		}

		public String Description {
			get {
				return _description;
			}
		}

		public FieldVerificationMode VerificationMode {
			get {
				return _verificationMode;
			}
		}

		public List<CheckmarkGroupObject> CheckmarkGroups {
			get {
				return _checkmarkGroups;
			}
		}

		/// <summary>
		/// Created with the object and never replaced, so callers add groups directly to the
		/// returned list.
		/// </summary>
		private List<CheckmarkGroupObject> _checkmarkGroups = new List<CheckmarkGroupObject>();
	}
}
