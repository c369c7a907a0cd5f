SELECT * FROM {0}Area WHERE FacilityAuditID = @facilityAuditID
