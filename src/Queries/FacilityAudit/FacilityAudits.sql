SELECT CONCAT('/FacilityAudit/', ID) AS Path, CONCAT('/Facility/', FacilityID) AS Facility, CONCAT('/Area?facilityAuditID=', ID) AS Areas,
	CONCAT('/Equipment?facilityAuditID=', ID) AS Equipment, AuditName, StartDate, EndDate, Notes
FROM {0}FacilityAudit
